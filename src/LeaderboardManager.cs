/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class LeaderboardManager : MonoBehaviour {


}
