/*
 * Reads the link and image address from the first exitpopupimg entry of the shared config XML into
 * static fields, downloads that image onto this object's renderer, and opens the link when the
 * object is clicked. Awake stores the instance in the static obj field, and Start runs the XML
 * read and download once.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
public class ExitPageImage:MonoBehaviour {
	public static ExitPageImage obj;
	public static string linkToTryMe=string.Empty ;
	public static string linkToTryMeImageLink =string.Empty ;
	
	private void Awake() {
		obj=this;
	}
	 
	void Start () 
	{
		init();
	}

	
	public void init() {
		// Nothing is read or downloaded until the shared config object exists and its XML document
		// has been loaded.
		if(gameConfigs.mee && gameConfigs.mee.xmlDoc!=null){
			XmlNodeList nodeForExitPage = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/exitpopupimg");
			XmlNode exitPopupNode = nodeForExitPage[0];
		
			linkToTryMe= exitPopupNode.Attributes.GetNamedItem("linkto").Value;
			linkToTryMeImageLink=exitPopupNode.Attributes.GetNamedItem("img").Value;
			StartCoroutine(LoadImage());
			Debug.Log( "Exit image loading in start...." );
		}
	}

	IEnumerator LoadImage() 
	{
		Debug.Log( "Exit image loading...." );
		WWW forImage = new WWW(linkToTryMeImageLink);
		yield return forImage;

		// On a download error the renderer keeps whatever texture it already had.
		if(forImage!=null && forImage.error== null){
			Debug.Log( "Exit image loaded...." );
			transform.GetComponent<Renderer>().material.mainTexture = forImage.texture;
		}
	}

	public void AfterClick(){
		if(gameConfigs.mee && gameConfigs.mee.xmlDoc!=null){
			XmlNodeList nodeForExitPage = gameConfigs.mee.xmlDoc.SelectNodes("gameconfigs/exitpopupimg");
			XmlNode exitPopupNode = nodeForExitPage[0];		
			string exitPagelinkTo= exitPopupNode.Attributes.GetNamedItem("linkto").Value;
			// The gate checks linkToTryMe, which init filled, so clicks do nothing while it is
			// still empty or two characters or fewer.
			if(exitPagelinkTo!=null && linkToTryMe.Length>2){
				Debug.Log("dev  EXITPAGE="+exitPagelinkTo);
				if (GameObject.Find ("H_Scroller")) {
					// The analytics message goes out only when an H_Scroller object exists, and
					// DontRequireReceiver means no error is raised if nothing on it handles the
					// message.
					GameObject.Find ("H_Scroller").SendMessage ("pluginAnalytics", "exitpromo",SendMessageOptions.DontRequireReceiver);
				}
                Application.OpenURL(exitPagelinkTo);
            }
		}
	}

	void OnMouseDown() {
		Invoke("AfterClick",0f);
	}
}
