/*
 * Keeps game-wide state on one component that survives scene loads. At startup it updates
 * PlayerPrefs counters and first-launch flags. It reports install referrers and emails to web
 * endpoints, and it runs a claim-lives flow that sends the player to the store and later checks
 * whether the promoted game is installed. It also reads more-games, free-games and menu entries
 * from the shared config XML, then downloads their images into static dictionaries or a sprite.
 * Static events tell other scripts when a claim succeeds or the XML should be refreshed, and the
 * coroutines started from static methods run on the instance returned by mee.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;


public class GameConfigs2015 : MonoBehaviour
{
	
	private static GameConfigs2015 _instance = null;
	public static int TotalLevels;
	public bool GotUnlimitedLives;

    public bool IsNeedMenuTryGame = true;
    public string IconBundleID = "com.calvivia.charmstar";
    public Sprite IconSprite;
	public string PushMessage;
	public const string PGS_KEY = "PGSSignedIn";
    public static bool isAIActivated=false;


	public delegate void ClaimedSuccess();
	public static event ClaimedSuccess ClaimedSuccessEvent;
	public delegate void UpdateXML();
	public static event UpdateXML UpdateXMLEvent;
	public delegate void CheckSkipLevel();
	public static event UpdateXML CheckSkipLevelEvent;
	public delegate void CoinsUpdate();
	public static event CoinsUpdate CoinsUpdateEvent;

	private bool processingRef = false;
	public static bool isNewUser=true;


	/// <summary>
	/// The getter searches the scene only while the cached reference is null and then reuses the
	/// found object; the setter replaces that cache directly.
	/// </summary>
	public static GameConfigs2015 mee{
		get{
			if(_instance==null){
				_instance = FindObjectOfType(typeof(GameConfigs2015)) as GameConfigs2015;
			}
			return _instance;
		}
		set{
			_instance = value;
		}
	}

	

	/// <summary>
	/// Setter-only: assigning either true or false raises UpdateXMLEvent, and the assigned value
	/// itself is ignored.
	/// </summary>
	public static bool ShouldUpdateXML{
		set {
			if(UpdateXMLEvent!=null){
				UpdateXMLEvent();
			}
		}
	}


	void OnEnable()
	{
		
	}

	void OnDisable() {
	    
	
	}



	 
    void Start() {
		// The no-ads key gets "false" only when it is absent, so an existing value is kept;
		// gameOpenCount starts from 0, so the first launch stores 1.
		if(!PlayerPrefs.HasKey(gameConfigs.NoAdsDone)){
			PlayerPrefs.SetString(gameConfigs.NoAdsDone,"false");
		}
         

        PlayerPrefs.SetInt("gameOpenCount", PlayerPrefs.GetInt("gameOpenCount", 0) + 1);
        
        
	}
        
	

    void Awake() {
        DontDestroyOnLoad(this.gameObject);
        // isNewUser starts true and stays true only on the launch that finds no "newuser" key;
        // that launch writes the key, so later launches set it to false.
        if (PlayerPrefs.HasKey("newuser"))
        {
            isNewUser = false;
        }
        else
        {
            PlayerPrefs.SetString("newuser", "false");
        }
    }

	void HandleauthenticationFailedEvent (string obj)
	{
		Debug.Log ("Devlog Authentication failed because of : " + obj);
	
	}



	public static void SetSkipLevel(){
	}
	public delegate void LeaderboardsShowed();
	public static event LeaderboardsShowed leaderboardsShowed;
	public static bool ShowLeaderBoardsOnSignIn=false;
	public static bool ShowAchievementsOnSignIn=false;

	public static bool isFullMsgCame=false;
	private void authenticationSucceededEvent(string param){
		
		Debug.Log("Unity authenticationSucceededEvent1");
		
	}

	private void userSignedOutEvent(){
		
	}

	private void finishedSharingEvent(string errorOrNull){
		// An empty or null argument counts as a successful share and records the flag as 1.
		if(errorOrNull==string.Empty || errorOrNull==null){

			PlayerPrefs.SetInt("gplussharedone",1);
			
			
		}
	}

	public static void moreGames()
	{
		Application.OpenURL("https://play.google.com/store/search?q=bribevia&c=apps");
	}
    public static void share()
    {
       
        string storeUrl = "https://play.google.com/store/apps/details?id=" + gameConfigs.gamePackageID;

		// AndroidJavaClass works only on an Android player; the shared text is the game name and
		// description joined by a newline.
		using (var pluginClass = new AndroidJavaClass("com.bribevia.moregames.webViewClass"))
        {
			pluginClass.CallStatic("nativeshare", storeUrl, gameConfigs.mee.gameName + "\n" + gameConfigs.mee.description);
        }

    }

	

    public void OnRateClicked(string clicked)
    {
        // Only the exact string "yes" records a rating; every other answer leaves PlayerPrefs
        // unchanged.
        if (string.Equals(clicked, "yes"))
        {
            PlayerPrefs.SetString("rated", "true");
        }
        else
        {
            
        }
    }

	public void fbdone()
	{
		
	}


	public static String myrefff=string.Empty;
	public void myreferrer(string myref)
	{
		// processingRef is cleared only when referrerstore finishes, so calls during a running
		// request are dropped; if neither branch below starts a request, the flag stays set and
		// every later call returns here.
		if (processingRef == true) {			
			return;
		}
		processingRef = true;
		
		// "sentref" holds "no" by default, then the pending referrer, then "yes" once a send
		// succeeds. A new referrer longer than 2 characters is saved before sending so a failed
		// send can be retried. A shorter or empty argument instead retries the saved value when it
		// is longer than 3 characters.
		if(PlayerPrefs.GetString("sentref","no")!="yes" && myref.Length>2){
			print("devlog unity got referrer GC2015 ="+myref);
			myrefff=myref;
			PlayerPrefs.SetString("sentref",myref);
			StartCoroutine(referrerstore(myref));
		}else if(PlayerPrefs.GetString("sentref","no")!="yes" && PlayerPrefs.GetString("sentref").Length>3){
			print("devlog referrer GC2015 failed last time trying now..="+PlayerPrefs.GetString("sentref"));
			StartCoroutine(referrerstore(PlayerPrefs.GetString("sentref")));
		}
	}
	public static bool PromoCodeActivated=false;
	public void onPromoCode(string answer)
	{
		if(answer == "yes"){
			// The promo code can be used once: the first "yes" writes "Used", and every later
			// "yes" shows the already-used toast.
			if(string.IsNullOrEmpty(PlayerPrefs.GetString("IsPromocodeUsed",string.Empty))){
				PlayerPrefs.SetString("IsPromocodeUsed","Used");
				gameConfigs.mee.jarToast("Successfully Promo Code activated..!");
			}
			else{
				gameConfigs.mee.jarToast("Promo Code already used..!");
			}

		}
		
	}

	public  void OnEmail(string email){
		// The literal "no" means the user declined; any other string is sent.
		if(email!="no"){
			print("devlog got email and sending ="+email);
			StartCoroutine(storeEmail(email));
		}else{
			print("devlog user email not giving..");
		}
	}

	IEnumerator storeEmail (string email) {

		if(email.Contains(".xml"))
		{
			email = email.Split('.')[0];
		}

		WWW www = new WWW ("http://promo-api.example/apps/bribevia_emailid.php?emailid="+Uri.EscapeDataString(email)+"&gameno="+gameConfigs.mee.gameXML_ID);

		yield return www;
		if (www.error == null) {
			print("devlog stored email to server..");
		}
	}

	IEnumerator referrerstore (string referrer) {
        string url;
        // A referrer such as "src_menuad" is sent as download_from=src and d_type=menuad; anything
        // after a second underscore is dropped.
        if (referrer.Contains("_"))
        {
            url = "http://downloads-api.example/gamedownload/download.php?download_from=" + referrer.Split('_')[0] + "&download_to="+gameConfigs.gamePackageID+"&d_type=" + referrer.Split('_')[1];
        }
        else
        {
            url = "http://downloads-api.example/gamedownload/download.php?download_from=" + referrer + "&download_to="+gameConfigs.gamePackageID;
        }

        WWW www = new WWW(url);
		
		yield return www;
		// The guard is cleared whatever the outcome. "sentref" becomes "yes" only on success, so a
		// failure leaves the pending referrer for the retry branch of myreferrer.
		processingRef = false;
		if (www.error == null) {
			print("devlog stored referrer to server..");
			PlayerPrefs.SetString("sentref","yes");
		}else{
			print("devlog Error at referrer to server.."+www.error);
		}
		
	}
	

    public void onMenuPageAdEvent()
    {
        
    }

    public void onLevelCompletePageAdEvent()
    {
        
    }

    public void onLevelFailPageAdEvent()
    {
        
    }

    public void onIngamePageEvent()
    {
        
    }
    public void onOthersPageAdEvent()
    {
        
    }
	public void OnNoAdsMessageOkay(string strr){
		
	}

    private static string MoreGamesPngLocation = string.Empty;
    public static string getPngUrl(string str, string folder = null)
    {
        // Takes the third dot-separated part of the package id and appends ".jpg", prefixed by
        // folder or, when folder is null, the more-games folder; "com.example.game" gives
        // "game.jpg". An id with fewer than three parts throws IndexOutOfRangeException.
        return (folder ?? MoreGamesPngLocation) + str.Split('.')[2] + ".jpg";
    }
    public static string getLinkToUrl(string str)
    {
        
        return "market://details?id=" + str;
    }

	public static void downLoadNewGame()
	{
		// currenGame must already hold a package id. It becomes the pending claim, and it is
		// appended to the underscore-separated "newgames" list, which therefore starts with "_".
		PlayerPrefs.SetString("CClaiming", currenGame);
		string newGamesList = PlayerPrefs.GetString("newgames", string.Empty) + "_" + currenGame;
		PlayerPrefs.SetString("newgames", newGamesList);
		gameConfigs.mee.jarToast("Come back and Claim after installed the game");
		Application.OpenURL("market://details?id=" + PlayerPrefs.GetString("CClaiming") + "&referrer=cakejam_2lives");
	}

	public static bool cliamNow()
	{
		currenGame = PlayerPrefs.GetString("CClaiming", string.Empty);
		// The claim succeeds only for a pending, non-empty id that the install check reports as
		// installed. The id then moves to "Cdone" and the pending slot is emptied, so the same
		// install cannot be claimed twice.
		if (currenGame != string.Empty && gameConfigs.isGameInstalled(currenGame))
		{
			PlayerPrefs.SetString("Cdone", PlayerPrefs.GetString("CClaiming", string.Empty));
			PlayerPrefs.SetString("CClaiming", string.Empty);
			if (ClaimedSuccessEvent != null)
			{
				ClaimedSuccessEvent();
			}
			gameConfigs.mee.jarToast("Congrats! You have earned 2 FREE Lives!");
			currenGame = string.Empty;
			return true;
		}
		gameConfigs.mee.jarToast("Install Game to claim Lives.");
		// Invoke calls by name on the instance from mee, which must be non-null; after one second
		// trythis reopens the store page for the pending id.
		mee.Invoke("trythis", 1f);
		return false;
	}

	void trythis()
	{
		Application.OpenURL("market://details?id=" + PlayerPrefs.GetString("CClaiming") + "&referrer=cakejam_2lives");
	}

    public  void setMoreGames()
    {
        // XmlNodeList's indexer returns null when there is no match, so each missing section is
        // skipped by the null checks below.
        var nodeFreegame = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/DownLoadFreegame")[0];
		if(nodeFreegame!=null)
		{
			DownLoadFreegameImg=nodeFreegame.Attributes.GetNamedItem("FreegameImg").Value;
			DownLoadFreegameData=nodeFreegame.Attributes.GetNamedItem("FreegameLink").Value;
		}

		var nodeMG = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/moregamepngs")[0];
		if(nodeMG!=null)
		{
			MoreGamesPngLocation=nodeMG.Attributes.GetNamedItem("FolderLocation").Value;
            // Both arrays are replaced on every call and sized to the number of moregame entries,
            // and each index starts its own download.
            XmlNodeList listOfmoreGames = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/moregame");
            int count = listOfmoreGames.Count;
            allMoregamesImgData = new string[count];
            allMoregamesLinkData = new string[count];
            for (int i = 0; i < count; i++) {
                var node = listOfmoreGames[i];
                string bundleID = node.Attributes.GetNamedItem("packageID").Value;

                // More-games textures are keyed by image URL, free-games textures by bare package
                // id, so lookups into the two dictionaries use different keys.
                allMoregamesImgData[i] = getPngUrl(bundleID);
                allMoregamesLinkData[i] = getLinkToUrl(bundleID);
                mee.StartCoroutine(loadMgImage(i));
            }
		}
		var nodegn = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/gamepngs")[0];
		if(nodegn!=null)
		{
			FreeGamesPngLocation=nodegn.Attributes.GetNamedItem("FolderLocation").Value;

			XmlNodeList newGames = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/newgame");
            int countFreeGames = newGames.Count;
            allFreegamesImgData = new string[countFreeGames];
            allFreegamesLinkData = new string[countFreeGames];
            for (int i = 0; i < countFreeGames; i++)
            {
				var node = newGames[i];
				string bundleId = node.Attributes.GetNamedItem("packageID").Value;
				
				allFreegamesImgData[i] = getPngUrl(bundleId, FreeGamesPngLocation);
                // Unlike the more-games list, the link array here stores the bare package id
                // rather than a market URI.
                allFreegamesLinkData[i] = bundleId;
                mee.StartCoroutine(loadFreeImage(i));
            }
		}

        StartCoroutine (SetMenuTryGame());
    }


    private IEnumerator SetMenuTryGame()
    {
        // Without a menu node, IsNeedMenuTryGame, IconBundleID and IconSprite keep their current
        // values.
        if  (gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/menu").Count<=0){
            yield break;
        }
        XmlNode menuNode = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/menu")[0];

        string iconPath = menuNode.Attributes.GetNamedItem("icon").Value;
        IconBundleID = menuNode.Attributes.GetNamedItem("id").Value;
        string needNewGame = menuNode.Attributes.GetNamedItem("on").Value;

        // An empty "on" attribute leaves IsNeedMenuTryGame unchanged; "0" turns it off, "2" turns
        // it on, and non-numeric text makes int.Parse throw FormatException, ending the coroutine.
        if (needNewGame.Length > 0)
        {

            if (int.Parse(needNewGame) > 0)
            {
                IsNeedMenuTryGame = true;
            }
            else
            {
                IsNeedMenuTryGame = false;
            }
        }
      

        // An empty id attribute falls back to the built-in default bundle id.
        if (IconBundleID.Length <= 0)
        {
            IconBundleID = "com.calvivia.charmstar";
        }

        
        WWW www = new WWW(iconPath);
        yield return www;
        if (www.error == null && www.texture != null)
        {
            // The sprite covers the whole texture, and Vector2.zero puts its pivot at the
            // bottom-left corner.
            IconSprite = Sprite.Create(www.texture,
          new Rect(0, 0, www.texture.width, www.texture.height),
          Vector2.zero);
        }
    }







	public static Dictionary<string,Texture> MoreGameImages = new Dictionary<string, Texture>(); 
    private static string[] allgamesData;
    public static string[] allMoregamesImgData;
    public static string[] allMoregamesLinkData;


    public static string DownLoadFreegameData;
    public static string DownLoadFreegameImg;

    public static Texture newGamePic;
    public static string[] allFreegamesImgData;
    public static string[] allFreegamesLinkData;

	public static string currenGame=string.Empty;

	public static Dictionary<string,Texture> FreeGameImages=new Dictionary<string,Texture>();
	private static string FreeGamesPngLocation=string.Empty;
	/// <summary>
	/// A failed download waits 5 seconds and starts a fresh copy of this coroutine for the same
	/// index, with no retry limit. The index is read from the arrays as they are at retry time.
	/// When the key is already present, the texture loaded first is kept.
	/// </summary>
	public static  IEnumerator loadFreeImage(int index) {
		WWW loadpng = new WWW(allFreegamesImgData[index]); 
		yield return loadpng;
		if (loadpng != null && loadpng.error == null) {
			if(!FreeGameImages.ContainsKey(allFreegamesLinkData[index])){
				FreeGameImages.Add(allFreegamesLinkData[index],loadpng.texture);
			}
		} else
		{
			yield return new WaitForSeconds(5f);
			mee.StartCoroutine(loadFreeImage(index));
		}
	}


    public static IEnumerator loadMgImage(int index)
    {
        WWW loadpng = new WWW(allMoregamesImgData[index]);
        yield return loadpng;
        if (loadpng != null && loadpng.error == null)
        {
            if (!MoreGameImages.ContainsKey(allMoregamesImgData[index]))
            {
                MoreGameImages.Add(allMoregamesImgData[index], loadpng.texture);
            }
        }
        else
        {
            yield return new WaitForSeconds(5f);
            mee.StartCoroutine(loadMgImage(index));
        }
    }
    
    /// <summary>
    /// Unlike the list loaders, a failure here is only logged and not retried, and newGamePic keeps
    /// its previous texture.
    /// </summary>
    public static IEnumerator loadImage(string imageUrl) {
		
		WWW loadpng = new WWW(imageUrl); 
		yield return loadpng;
		if (loadpng.error == null){
			newGamePic=loadpng.texture;
			
		}else
		{
			Debug.Log("Devlog no Image Loaded.." + loadpng.error);
			
		}
	}



	/// <summary>
	/// Snapshot callbacks only log their result and change no state.
	/// </summary>
	void loadSnapshotFailedEvent(string error){
		Debug.Log("Devlog5 loadSnapshotFailedEvent: "+error);
	}
	
	void saveSnapshotSucceededEvent(){
		Debug.Log("Devlog5  saveSnapshotSucceededEvent");
	}
	void saveSnapshotFailedEvent(string error){
		Debug.Log("Devlog5 saveSnapshotFailedEvent: "+error);
	}
}
