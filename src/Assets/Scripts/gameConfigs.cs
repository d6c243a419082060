// gameConfigs: downloads the game's XML config from the promo server and hands it on to ImageLoader, ExitPageImage
// and GameConfigs2015; also the phone calls and the click store they share.
using System.Collections;
using System.Xml;
using UnityEngine;

public class gameConfigs : MonoBehaviour
{
	/// <summary>
	/// Set by Awake to the instance woken last.
	/// </summary>
	public static gameConfigs mee;
	public const string NoAdsDone = "NoAdsDone";
	public static string gamePackageID = string.Empty;
	public static bool LoadedNextScene = false;
	public static string menuAdClickLink = string.Empty;
	public string gameName;
	public string description;
	public int gameXML_ID;
	[HideInInspector]
	public XmlDocument xmlDoc;

	void Awake() {
		mee = this;
	}

	void Start() {
		StartCoroutine(loadXML());
	}

	IEnumerator loadXML() {
		WWW www = new WWW("http://promo-api.example/apps/" + gameXML_ID + ".xml");
		yield return www;
		string error = www.error;
		if (error == null) {
			try {
				xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(www.text);
			} catch (XmlException e) {
				xmlDoc = null;
				error = e.Message;
			}
		}
		// On any failure ImageLoader is told "0" with no image and the coroutine stops, so
		// ExitPageImage and GameConfigs2015 are not notified.
		if (error != null) {
			print("devlog game xml not loaded.." + error);
			if (ImageLoader.mee) {
				ImageLoader.mee.loadImageForMenuAd("0", null);
			}
			yield break;
		}
		// Without a gameconfigs/menuad node, a detached empty element stands in, so each
		// GetAttribute gives an empty string and the click link becomes empty.
		XmlElement menuAd = xmlDoc.SelectSingleNode("gameconfigs/menuad") as XmlElement ?? xmlDoc.CreateElement("menuad");
		menuAdClickLink = menuAd.GetAttribute("linkto");
		if (ImageLoader.mee) {
			ImageLoader.mee.loadImageForMenuAd(menuAd.GetAttribute("on"), menuAd.GetAttribute("img"));
		}
		// Each listener is called only if it is in the scene, in the order ImageLoader, the exit
		// page, then GameConfigs2015.
		if (ExitPageImage.obj) {
			ExitPageImage.obj.init();
		}
		if (GameConfigs2015.mee) {
			GameConfigs2015.mee.setMoreGames();
		}
	}

	public void jarToast(string msg) {
		using (var pluginClass = new AndroidJavaClass("com.bribevia.moregames.webViewClass")) {
			pluginClass.CallStatic("showToast", msg);
		}
	}

	public static bool isGameInstalled(string packageID) {
		using (var pluginClass = new AndroidJavaClass("com.bribevia.moregames.webViewClass")) {
			return pluginClass.CallStatic<bool>("isInstalled", packageID);
		}
	}

	public void clickstorePHP(string packageID, string from) {
		// gameXML_ID of this instance names the game in the request; the result is only printed,
		// and a failed store is not retried.
		StartCoroutine(clickstore("http://promo-api.example/apps/bribevia_clickstore.php?packageid=" + packageID + "&from=" + from + "&gameno=" + gameXML_ID));
	}

	IEnumerator clickstore(string url) {
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null) {
			print("devlog stored click to server..");
		} else {
			print("devlog click not stored.." + www.error);
		}
	}
}
