/*
 * Fetches and posts leaderboard scores through Unity WWW coroutines, parsing XML replies into a
 * sorted list and a five-slot top array. Each public method first stores a request address in the
 * shared uri field, then starts a coroutine by name. That coroutine reads uri before its first
 * yield, so a later call changes only later requests. A success reply to a posted score starts a
 * fresh fetch of best scores.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class Leadboard : MonoBehaviour {

	public struct leaderboardDataSet
	{
		public string name;
		public float score;
	}
	public XmlDocument xmlDoc = new XmlDocument();
	private XmlNode root;
	private string uri;

	/// <summary>
	/// Set in Awake, and set again from Update if it is ever null.
	/// </summary>
	public static Leadboard S;
	private System.Collections.Generic.List<leaderboardDataSet> leaderList = new System.Collections.Generic.List<leaderboardDataSet>();
	public leaderboardDataSet[] topPlayers = new leaderboardDataSet[5];

	void Awake(){
		S = this;
		// A null resolver makes LoadXml skip fetching any external resources that the reply refers
		// to.
		xmlDoc.XmlResolver = null;
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (S == null) {
			S = this;
		}
	}

	IEnumerator GetBestScore()
	{
		WWW www = new WWW (uri);

		yield return www;

		xmlDoc.LoadXml (www.text);
		leaderList.Clear();
		// Only top-level nodes named scores are read. Each child is one entry: its username
		// attribute gives the name, and its first child carries the score attribute. int.Parse
		// throws on a non-integer score.
		foreach (XmlNode node in xmlDoc.ChildNodes) {
			if(node.Name == "scores"){
				foreach(XmlNode node2 in node.ChildNodes){
					leaderboardDataSet leaderData;
					leaderData = new leaderboardDataSet();

					XmlNode userNode = node2;
					leaderData.name = userNode.Attributes["username"]. Value;
					XmlNode scoreNode = userNode.FirstChild;

					// Scores are stored negated (500 as -500); negated back here.
					leaderData.score = -1.0f * int.Parse(scoreNode.Attributes["score"].Value);
					leaderList.Add(leaderData);
				}
			}
		}
		SortTopScores ();
		// Copies at most five entries. With fewer results, the slots past the count keep whatever
		// they held before.
		for(int i = 0; i < 5 && i < leaderList.Count;i++){
			topPlayers[i] = leaderList[i];
		}
	}



	IEnumerator SendScore()
	{
		WWW www = new WWW (uri);
		yield return www;
		xmlDoc.LoadXml (www.text);
		foreach (XmlNode node in xmlDoc.ChildNodes) {
			Debug.Log(node.Name);
			if(node.Name == "success"){
				GetBestScores();
			}else if(node.Name == "error"){
			}
		}
	}
	public void CreateHighScore(){

	}
	IEnumerator CreateUser()
	{
		WWW www = new WWW (uri);
		yield return www;
		xmlDoc.LoadXml (www.text);
		foreach (XmlNode node in xmlDoc.ChildNodes) {
			Debug.Log(node.Name);
			if(node.Name == "success"){
			}else if(node.Name == "error"){
			}
		}
	}
	void SortTopScores(){
		// Comparing c2 to c1 sorts by descending score, so the highest score ends up at index 0.
		leaderList.Sort(delegate(leaderboardDataSet c1, leaderboardDataSet c2) {return c2.score.CompareTo(c1.score);});
	}
	public void SendHighScore(string name,int score){
		// Negated to the stored form, which GetBestScore negates back. Sending 500 posts -500.
		score *= -1;
		uri = "https://www.scoreoid.com/api/createScore?api_key=YOUR_API_KEY&game_id=YOUR_GAME_ID&response=XML&username="+name+"&score="+score;
		StartCoroutine ("SendScore");
	}
	public void GetBestScores(){
		uri = "https://www.scoreoid.com/api/getBestScores?api_key=YOUR_API_KEY&game_id=YOUR_GAME_ID&response=XML";
		StartCoroutine ("GetBestScore");
	}
}
