// The start: plays the Unity player's part. It builds the scene as the editor would have saved it, runs its frames,
// then passes each line of input on: "click X Y" taps the screen; "Object Method [arg]" sends that message to the
// object, as the Android plugin (UnitySendMessage) or a UI button does.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
	public static void Main()
	{
		// The scene is built and given up to 30 seconds of frames before any input is read, so
		// Start and the config download come first.
		Build("PlayerPrefs.txt");
		Host.Run(30);
		for (string line; (line = Console.ReadLine()) != null; )
		{
			// At most three parts, so an argument after the method name may hold spaces: in "Obj
			// Method a b" the argument is "a b".
			string[] words = line.Split(' ', 3);
			if (words[0] == "click")
				Host.Tap(float.Parse(words[1]), float.Parse(words[2]));
			else
				GameObject.Find(words[0])?.SendMessage(words[1], words.Length > 2 ? words[2] : null);
			Host.Run(30);
		}
	}

	public static void Build(string prefsFile)
	{
		Host.Boot(prefsFile);
		var configs = new GameObject("GameConfigs2015");
		var game = configs.AddComponent<gameConfigs>();
		game.gameXML_ID = 101;
		game.gameName = "Cake Jam";
		game.description = "Match the cakes and jam!";
		configs.AddComponent<GameConfigs2015>();

		var fgAds = new GameObject("FgAds");
		fgAds.AddComponent<RawImage>();
		fgAds.SetActive(false);
		var loader = new GameObject("ImageLoader").AddComponent<ImageLoader>();
		loader.gamePackageName = "com.bribevia.cakejam";
		loader.menuLevelName = "Menu";
		loader.menuLevelLoadTime = 1;
		loader.FgAds = fgAds;
		loader.closeBtn = new GUIStyle();
		loader.closeBtn.normal.background = new Texture2D(64, 64);

		var exitPage = new GameObject("ExitPageImage");
		exitPage.AddComponent<Renderer>();
		exitPage.AddComponent<ExitPageImage>();
	}
}
