/*
 * Fills one leaderboard row with a rank frame sprite, rank number, name, picture, level and score.
 * Frame sprites are loaded from Resources on first use and kept in static fields, so every row
 * shares one loaded copy of each. The overloads taking user records look up the picture through
 * FBLeaderboardData.getPicture and forward to the five-argument setInfo. UpdateProfilePicture can
 * swap the picture in later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FBLeaderboardEntry : MonoBehaviour
{
	private static Sprite sprite_rank_1;
	private static Sprite sprite_rank_2;
	private static Sprite sprite_rank_3;
	private static Sprite sprite_rank_other;


	[SerializeField] private Image      m_imageFrame;
	[SerializeField] private TextMeshProUGUI m_textIndex;
	[SerializeField] private RawImage   m_profilePicture;
	[SerializeField] private Text       m_textUserName;
	[SerializeField] private TextMeshProUGUI      m_textLevel;
	[SerializeField] private TextMeshProUGUI      m_textScore;


	/// <summary>
	/// Loads only while the cached field is null, so the Resources lookup repeats on each access if
	/// no sprite exists at that path.
	/// </summary>
	private static Sprite SpriteRank1{
		get{
			if(sprite_rank_1 == null){
				sprite_rank_1 = Resources.Load<Sprite>("sprites/ranking/1st-frame");
			}
			return sprite_rank_1;
		}
	}

	private static Sprite SpriteRank2{
		get{
			if(sprite_rank_2 == null){
				sprite_rank_2 = Resources.Load<Sprite>("sprites/ranking/2nd-frame");
			}
			return sprite_rank_2;
		}
	}

	private static Sprite SpriteRank3{
		get{
			if(sprite_rank_3 == null){
				sprite_rank_3 = Resources.Load<Sprite>("sprites/ranking/3rd-frame");
			}
			return sprite_rank_3;
		}
	}

	private static Sprite SpriteRankOther{
		get{
			if(sprite_rank_other == null){
				sprite_rank_other = Resources.Load<Sprite>("sprites/ranking/normal-frame");
			}
			return sprite_rank_other;
		}
	}

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Ranks 1 to 3 get their own frames, and any other value, including 0 or negatives, gets the
	/// normal frame. This overload leaves the picture and score untouched and writes the level as a
	/// bare number.
	/// </summary>
	public void setInfo(int pRank, string pUserName, Texture pUserPicture, int pLevel)
	{
		switch (pRank) {
			case 1:
				m_imageFrame.sprite = SpriteRank1;
				break;
			case 2:
				m_imageFrame.sprite = SpriteRank2;
				break;
			case 3:
				m_imageFrame.sprite = SpriteRank3;
				break;
			default:
				m_imageFrame.sprite = SpriteRankOther;
				break;
		}
		m_textIndex.text = pRank.ToString();
		m_textUserName.text = pUserName;

		m_textLevel.text =  pLevel.ToString();
	}

	public void setInfo(int pRank, string pUserName, Texture pUserPicture, string pLevel, int pScore)
	{
		switch (pRank) {
			case 1:
				m_imageFrame.sprite = SpriteRank1;
				break;
			case 2:
				m_imageFrame.sprite = SpriteRank2;
				break;
			case 3:
				m_imageFrame.sprite = SpriteRank3;
				break;
			default:
				m_imageFrame.sprite = SpriteRankOther;
				break;
		}
		m_textIndex.text = pRank.ToString();
		m_textUserName.text = pUserName;
		m_profilePicture.texture = pUserPicture;

		m_textLevel.text = "Level " + pLevel;
		m_textScore.text =  pScore.ToString();

	}

	public void setInfo(int pRank, FBLeaderboardUser pUserInfo){
		setInfo(pRank, pUserInfo.Name, FBLeaderboardData.getPicture(pUserInfo.Id) , pUserInfo.Score, 0);
	}

	public void setInfo(int pRank, LeaderboardEntry pUserInfo){
		setInfo(pRank, pUserInfo.Name, FBLeaderboardData.getPicture(pUserInfo.ID), pUserInfo.Level.ToString(), pUserInfo.Score);
	}

	/// <summary>
	/// Placeholder row for the local player, showing the stored level plus one as LevelUp does. It
	/// disables the index text and picture, and no setInfo overload re-enables them, so reusing
	/// this row for another entry keeps both hidden.
	/// </summary>
	public void setDefaultInfo(){
		m_imageFrame.sprite = SpriteRankOther;
		m_textIndex.enabled = false;
		m_textUserName.text = "You";
		m_profilePicture.enabled = false;
		m_textLevel.text = "Level " + (LocalPlayerProfile.Instance.level + 1).ToString();
	}

	public void UpdateProfilePicture(Texture pImage){
		m_profilePicture.texture = pImage;
	}
}
