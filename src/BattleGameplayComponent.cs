/*
 * Sends the current battle's score and a finish flag of 1 or 0 to the server's updateBattleScore
 * endpoint, and does nothing outside an online battle. The battle id is read from the status
 * stored in LocalPlayerProfile. A successful reply replaces that status, so each later call
 * reports against the battle the server last described.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reports the player's score in an online battle and keeps the battle status the server answers.
/// </summary>
public class BattleGameplayComponent : MonoBehaviour
{
    public void UpdateMyScore(int score, bool bFinish)
    {
        if (!LocalPlayerProfile.Instance.isOnlineBattle)
            return;

        WWWForm form = new WWWForm();
        form.AddField("playerId", OnlinePlayerProfile.Instance.dataInfo.m_onlineId);
        form.AddField("battleId", JsonHelper.GetString(LocalPlayerProfile.Instance.lastBattleStatus, "battleId", string.Empty));
        form.AddField("newScore", score);
        form.AddField("isFinish", bFinish ? 1 : 0);

        string url = string.Format("{0}/updateBattleScore", GameDefines.API_SERVER);
        GameServerAPI.Instance.PostAPI(url, form, (err, result) =>
        {
            // An error, a reply without success true, or one without a data object leaves the
            // stored status unchanged.
            if (!string.IsNullOrEmpty(err))
                return;
            JObject jObject = JObject.Parse(result);
            if (JsonHelper.GetBool(jObject, "success", false))
            {
                JObject jData = jObject["data"] as JObject;
                if (jData != null)
                {
                    LocalPlayerProfile.Instance.lastBattleStatus = jData;
                }
            }
        });
    }
}
