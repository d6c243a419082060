/*
 * Controls the menu ad shown before the menu scene. Depending on the config value, it either
 * downloads an image into the FgAds object and shows a close button drawn in OnGUI, or it
 * schedules an async load of the menu scene. Closing the ad, clicking it or a failed download all
 * end in loadmenusomedelay, and the shared LoadedNextScene flag makes sure LoadSceneAsync is
 * issued only once. Awake and Start both copy the package name into the shared config.
 */
using UnityEngine ;
using System.Collections ;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ImageLoader : MonoBehaviour 
{
	private GameObject menuImg ;
	public bool isPortraitGame;
	public GUIStyle closeBtn;
	public bool closeButtonIsLeftSide;
	public GameObject FgAds;
	public static bool needChartBoost = true;
	public string menuLevelName="EnterUrMenupageName";
	public string gamePackageName="YouPackageName";
	public int menuLevelLoadTime=1;
	[HideInInspector]
	public AsyncOperation AsyncOperationObj;
	private Vector3 progressBarLocalScale;
	public static ImageLoader mee;
	WWW  www2;
	private bool isShowingMenuAd=false;
	void Awake() {
		gameConfigs.gamePackageID=gamePackageName;
	}

	public void loadImageForMenuAd(string menuAdVal,string imageToLoad)
	{
			int menuAdOn;
			// Text that does not parse leaves menuAdOn at 0, which takes the no-ad path. "1" with
			// an image URL longer than 2 characters downloads the ad, and "1" without one loads
			// the menu at once.
			int.TryParse(menuAdVal,out menuAdOn);
			if (menuAdOn == 1) {
				if (imageToLoad != null && imageToLoad.Length > 2) {
				StartCoroutine (LoadImage (imageToLoad));
				} else {
					loadmenusomedelay();
					return;
				}
			} else {
				
			print("devlog nomenu ad require..");
				// A menuLevelLoadTime of 0 loads immediately; any other value delays the load by
				// that many seconds.
				if(menuLevelLoadTime!=0){
			Invoke("loadmenusomedelay",menuLevelLoadTime);
				}else{
					loadmenusomedelay();
				}
			}
		}

	void loadmenusomedelay()
	{
		// The flag is set after the check, so repeated calls from the close button, a click or a
		// failure start only one scene load.
		if(!gameConfigs.LoadedNextScene)
		{
			AsyncOperationObj = SceneManager.LoadSceneAsync(menuLevelName);
		}
		gameConfigs.LoadedNextScene=true;
		}	 

	IEnumerator LoadImage(string imageUrl) {
		isShowingMenuAd = true;
		www2 = new WWW (imageUrl); 
		yield return www2;
		if (www2.error == null) {
			// menuImg is assigned only on success, and OnGUI draws the close button only while it
			// is set.
			menuImg = FgAds;
			FgAds.SetActive(true);
			menuImg.GetComponent<UnityEngine.UI.RawImage>().texture = www2.texture;

		} else {
			loadmenusomedelay();
			print("devlog pic png NOT loaded IO="+imageUrl);
			}

	}

	void Start ()
	{
		mee = this;
		gameConfigs.gamePackageID=gamePackageName;
		if (closeBtn == null || closeBtn.normal.background == null)
		{
			Debug.LogWarning("Hello...Pls add Close button image to the CloseBtn style in ImageLoader.cs");
			// The warning toast goes through an Android plugin class, so it only works on an
			// Android player.
			using (var ajc = new AndroidJavaClass ("com.example.passmsg.MainActivity"))
			{
				ajc.CallStatic("showUnityMsg","Check: Close Button In ImageLoader.");
			}
		}
	}

	void OnGUI()
	{
		if (menuImg != null && !closeButtonIsLeftSide)
		{
			// The button is a square one fifteenth of the screen width, 10 pixels from the top; at
			// 1080 pixels wide it sits at x=990 with size 72, or at x=90 on the left side.
			if (GUI.Button(new Rect(Screen.width - (Screen.width /12),10, Screen.width /15,Screen.width /15), "", closeBtn))
				menuClickFun ();
		}
		if (menuImg != null && closeButtonIsLeftSide)
		{
			if (GUI.Button(new Rect(Screen.width /12,10, Screen.width /15,Screen.width /15), "", closeBtn))
				menuClickFun ();
		}
	}

	void menuClickFun(){
		Destroy(menuImg);
		enabled = false;
			loadmenusomedelay();
	}
	public void UrLFgGames ()
	{
		menuAdClicked (Input.mousePosition);
	}


	void Update(){
		if (Input.GetMouseButtonUp (0)) {			
		}
		if(AsyncOperationObj!=null){
			
		}
		if(isShowingMenuAd && AsyncOperationObj == null && www2!=null){
			
		}
	}

	void menuAdClicked (Vector2 position)
	{
		// Nothing happens unless the ad object is showing with a RawImage.
		if (menuImg && menuImg.GetComponent<UnityEngine.UI.RawImage>()) {
			if (gameConfigs.menuAdClickLink.Length > 2) {
				enabled = false;
				Destroy(menuImg);
				// The text after the first '=' is reported, so "...?id=pkg" reports "pkg". A
				// referrer tagged with this game's package name and "_menuad" is appended unless
				// the link already contains one.
				if(gameConfigs.menuAdClickLink.Contains("="))
					gameConfigs.mee.clickstorePHP(gameConfigs.menuAdClickLink.Split('=')[1],"menuad");
				if(gameConfigs.menuAdClickLink.Contains("referrer")){
					Application.OpenURL(gameConfigs.menuAdClickLink);
				}else{
					Application.OpenURL(gameConfigs.menuAdClickLink + "&referrer=" + gamePackageName + "_menuad");
				}
				loadmenusomedelay();
			} else {
					// Without a usable link, the ad is dismissed and the menu load uses the same
					// delay rule as the no-ad path.
					print("no link with menu page add.");
					Destroy(menuImg);
					enabled = false;
					if(menuLevelLoadTime!=0){
					Invoke("loadmenusomedelay",menuLevelLoadTime);
					}else{
						loadmenusomedelay();
					}
				
			}
		}
	}
}
