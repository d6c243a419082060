// One test for each job of the scripts, and the error paths they rest on. Each starts the game as the example
// does, with the server stand-in on a free loopback port, runs frames, and reads what the stand-ins print and store.
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
	static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
	static readonly string log = Path.Combine(data, "requests.log");
	/// <summary>
	/// Started once for the class and shared by every test; tests run one at a time since they
	/// share Console, the proxy and the engine statics.
	/// </summary>
	static readonly WebProxy server = Serve();
	static readonly string prefs = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
	/// <summary>
	/// xUnit builds a new instance per test, so each test reads only its own printed output.
	/// </summary>
	readonly StringWriter output = new();

	/// <summary>
	/// Port 0 lets the OS pick a free port, which is released at once for the caller to use.
	/// </summary>
	static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Polls with a TCP connect every 50 ms until the listener accepts, so the first request cannot
	/// reach a port not yet open.
	/// </summary>
	static WebProxy Serve()
	{
		int port = FreePort();
		string[] args = [port.ToString(), data];
		new Thread(() => PromoServer.Main(args)) { IsBackground = true }.Start();
		while (true)
			try
			{
				new TcpClient().Connect(IPAddress.Loopback, port);
				return new WebProxy("http://127.0.0.1:" + port);
			}
			catch (SocketException)
			{
				Thread.Sleep(50);
			}
	}

	/// <summary>
	/// Deleting the log and the prefs file gives each test an empty store and a new user.
	/// </summary>
	public JobTests()
	{
		HttpClient.DefaultProxy = server;
		Console.SetOut(output);
		File.Delete(log);
		File.Delete(prefs);
	}

	/// <summary>
	/// Points WWW at a proxy port where nothing listens, so every request fails with a connection
	/// error.
	/// </summary>
	static void Offline() => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + FreePort());

	// A new start of the game, as a new process would see it: the statics afresh, the prefs kept.
	void Start(Action scene = null, float seconds = 10)
	{
		// These statics are not cleared by Host.Boot, so they are reset by hand.
		GameConfigs2015.mee = null;
		GameConfigs2015.isNewUser = true;
		GameConfigs2015.MoreGameImages.Clear();
		GameConfigs2015.FreeGameImages.Clear();
		gameConfigs.LoadedNextScene = false;
		Example.Build(prefs);
		// Runs after Build, when Awake has run but Start has not, so a change made here, such as
		// gameXML_ID, is what loadXML uses in the first frame.
		scene?.Invoke();
		Host.Run(seconds);
	}

	static void Send(string target, string method, string value = null)
	{
		// Find skips inactive objects, so sending to one throws NullReferenceException.
		GameObject.Find(target).SendMessage(method, value);
		Host.Run(10);
	}

	static void Tap(float x, float y)
	{
		Host.Tap(x, y);
		Host.Run(10);
	}

	static ImageLoader Loader => GameObject.Find("ImageLoader").GetComponent<ImageLoader>();
	string Printed => output.ToString();
	static string Stored => File.Exists(log) ? File.ReadAllText(log) : "";
	/// <summary>
	/// Splitting on the text gives one more piece than it has matches: "xAyA" split on "A" gives
	/// three pieces, so two.
	/// </summary>
	int Count(string text) => Printed.Split(text).Length - 1;
	/// <summary>
	/// Counts over all output of the test, so a second Start adds to the first.
	/// </summary>
	int MenuLoads => Count("Loading scene Menu");

	[Fact]
	public void StartHandsTheConfigOn()
	{
		Start();
		Assert.NotNull(gameConfigs.mee.xmlDoc);
		Assert.Equal(80, Loader.FgAds.GetComponent<RawImage>().texture.height);
		Assert.Equal(60, GameObject.Find("ExitPageImage").GetComponent<Renderer>().material.mainTexture.width);
		Assert.Equal(2, GameConfigs2015.allMoregamesImgData.Length);
		Assert.Equal(0, MenuLoads);
	}

	[Fact]
	public void WithTheConfigUnreachableTheMenuStillLoads()
	{
		Offline();
		Start();
		// With the config unreachable, the error path keeps xmlDoc null and the menu still loads
		// once.
		Assert.Null(gameConfigs.mee.xmlDoc);
		Assert.Equal(1, MenuLoads);
		Assert.NotNull(Loader.AsyncOperationObj);
	}

	[Fact]
	public void AConfigThatIsNotXmlOrLacksTheAdImageStillLoadsTheMenu()
	{
		string config = Path.Combine(data, "apps", "102.xml");
		// Served with a success status, so WWW sets no error and only the XML parse fails.
		File.WriteAllText(config, "Service Unavailable");
		Start(() => gameConfigs.mee.gameXML_ID = 102);
		Assert.Null(gameConfigs.mee.xmlDoc);
		Assert.Equal(1, MenuLoads);
		// The second try is the 101 config without the menu ad image, so everything but the ad
		// image still arrives.
		File.WriteAllText(config, File.ReadAllText(Path.Combine(data, "apps", "101.xml")).Replace(" img=\"http://promo-api.example/images/menuad.jpg\"", ""));
		Start(() => gameConfigs.mee.gameXML_ID = 102);
		Assert.Equal(2, MenuLoads);
		Assert.Equal(2, GameConfigs2015.MoreGameImages.Count);
	}

	[Fact]
	public void LaunchBookkeepingOutlivesTheRun()
	{
		Start();
		Assert.True(GameConfigs2015.isNewUser);
		Assert.Equal("false", PlayerPrefs.GetString(gameConfigs.NoAdsDone));
		PlayerPrefs.SetString(gameConfigs.NoAdsDone, "true");
		// The prefs file kept from the first Start makes this one a returning user with two opens
		// counted.
		Start();
		Assert.False(GameConfigs2015.isNewUser);
		Assert.Equal("true", PlayerPrefs.GetString(gameConfigs.NoAdsDone));
		Assert.Equal(2, PlayerPrefs.GetInt("gameOpenCount"));
	}

	[Fact]
	public void MoreAndFreeGamesComeFromTheConfig()
	{
		// Set false before the config arrives, so the true asserted below must come from it.
		Start(() => GameConfigs2015.mee.IsNeedMenuTryGame = false);
		string site = "http://promo-api.example/";
		Assert.Equal([site + "moregames/cakejam.jpg", site + "moregames/candyfarm.jpg"], GameConfigs2015.allMoregamesImgData);
		Assert.Equal("market://details?id=com.bribevia.candyfarm", GameConfigs2015.allMoregamesLinkData[1]);
		Assert.Equal([site + "freegames/jellyblast.jpg", site + "freegames/fruitpop.jpg"], GameConfigs2015.allFreegamesImgData);
		Assert.Equal(["com.bribevia.jellyblast", "com.bribevia.fruitpop"], GameConfigs2015.allFreegamesLinkData);
		Assert.Equal(site + "freegames/jellyblast.jpg", GameConfigs2015.DownLoadFreegameImg);
		Assert.Equal(32, GameConfigs2015.MoreGameImages[site + "moregames/candyfarm.jpg"].width);
		Assert.Equal(32, GameConfigs2015.FreeGameImages["com.bribevia.fruitpop"].width);
		Assert.Equal("com.bribevia.jellyblast", GameConfigs2015.mee.IconBundleID);
		Assert.True(GameConfigs2015.mee.IsNeedMenuTryGame);
		Assert.Equal(64, GameConfigs2015.mee.IconSprite.rect.width);
	}

	[Fact]
	public void FailedGameImagesAreTriedAgainAfterAPause()
	{
		string[] images = [Path.Combine(data, "moregames", "candyfarm.jpg"), Path.Combine(data, "freegames", "fruitpop.jpg")];
		foreach (string image in images)
			File.Move(image, image + ".off");
		try
		{
			// One second is too short for the retry pause, so each list holds just the image that
			// loaded.
			Start(seconds: 1);
		}
		finally
		{
			// Restored even when Start throws, so later tests find the images.
			foreach (string image in images)
				File.Move(image + ".off", image);
		}
		Host.Run(1);
		Assert.Equal(1, GameConfigs2015.MoreGameImages.Count);
		Assert.Equal(1, GameConfigs2015.FreeGameImages.Count);
		// With the files back, the retries after the pause fill both lists.
		Host.Run(10);
		Assert.Equal(2, GameConfigs2015.MoreGameImages.Count);
		Assert.Equal(2, GameConfigs2015.FreeGameImages.Count);
	}

	[Fact]
	public void ReferrerGoesToTheDownloadsServer()
	{
		Start();
		Send("GameConfigs2015", "myreferrer", "com.some.game_2lives");
		// "com.some.game_2lives" becomes download_from=com.some.game and d_type=2lives, and
		// sentref turns to "yes" once stored.
		Assert.Contains("downloads-api.example/gamedownload/download.php?download_from=com.some.game&download_to=com.bribevia.cakejam&d_type=2lives", Stored);
		Assert.Equal("yes", PlayerPrefs.GetString("sentref"));
	}

	[Fact]
	public void FailedReferrerIsSentAgainOnTheNextMessage()
	{
		Start();
		// Going offline after Start lets the config load first, so only the referrer send fails.
		Offline();
		Send("GameConfigs2015", "myreferrer", "com.some.game_2lives");
		Assert.Equal("com.some.game_2lives", PlayerPrefs.GetString("sentref"));
		HttpClient.DefaultProxy = server;
		// An empty referrer resends the one kept in sentref.
		Send("GameConfigs2015", "myreferrer", "");
		Assert.Contains("download_from=com.some.game&", Stored);
		Assert.Equal("yes", PlayerPrefs.GetString("sentref"));
	}

	[Fact]
	public void EmailGoesToThePromoServerUnlessNo()
	{
		Start();
		Send("GameConfigs2015", "OnEmail", "no");
		Assert.Equal("", Stored);
		Send("GameConfigs2015", "OnEmail", "player+cakes@mail.example");
		// The address is URL-encoded: + becomes %2B and @ becomes %40.
		Assert.Contains("promo-api.example/apps/bribevia_emailid.php?emailid=player%2Bcakes%40mail.example&gameno=101", Stored);
	}

	[Fact]
	public void PromoCodeActivatesOnce()
	{
		Start();
		Send("GameConfigs2015", "onPromoCode", "yes");
		Send("GameConfigs2015", "onPromoCode", "yes");
		// The two toasts are printed one after the other, the second for the repeated code.
		Assert.Contains("showToast(Successfully Promo Code activated..!)\nPhone calls com.bribevia.moregames.webViewClass.showToast(Promo Code already used..!)", Printed);
	}

	[Fact]
	public void RateIsKeptOnlyForYes()
	{
		Start();
		Send("GameConfigs2015", "OnRateClicked", "later");
		Assert.False(PlayerPrefs.HasKey("rated"));
		Send("GameConfigs2015", "OnRateClicked", "yes");
		Assert.Equal("true", PlayerPrefs.GetString("rated"));
	}

	[Fact]
	public void ShareSendsTheStoreLinkToThePlugin()
	{
		Start();
		GameConfigs2015.share();
		Assert.Contains("webViewClass.nativeshare(https://play.google.com/store/apps/details?id=com.bribevia.cakejam, Cake Jam\nMatch the cakes and jam!)", Printed);
	}

	[Fact]
	public void MoreGamesOpensTheStoreSearch()
	{
		// Runs without Start, on whatever scene the engine statics hold.
		GameConfigs2015.moreGames();
		Assert.Contains("Phone opens https://play.google.com/store/search?q=bribevia&c=apps", Printed);
	}

	[Fact]
	public void FreeLivesAreClaimedOnceTheGameIsInstalled()
	{
		Start();
		bool claimed = false;
		GameConfigs2015.ClaimedSuccessEvent += () => claimed = true;
		GameConfigs2015.currenGame = "com.bribevia.jellyblast";
		GameConfigs2015.downLoadNewGame();
		Assert.Equal("_com.bribevia.jellyblast", PlayerPrefs.GetString("newgames"));
		// isInstalled has no answer in Host.phone, so the stub gives false and the claim fails.
		Assert.False(GameConfigs2015.cliamNow());
		Host.Run(5);
		Assert.Contains("showToast(Install Game to claim Lives.)", Printed);
		// Two store opens with the lives referrer are expected within these five seconds.
		Assert.Equal(2, Count("Phone opens market://details?id=com.bribevia.jellyblast&referrer=cakejam_2lives"));
		// From here the phone reports the game as installed.
		Host.phone["com.bribevia.moregames.webViewClass.isInstalled"] = true;
		Assert.True(GameConfigs2015.cliamNow());
		Assert.True(claimed);
		Assert.Equal("com.bribevia.jellyblast", PlayerPrefs.GetString("Cdone"));
		Assert.Contains("showToast(Congrats! You have earned 2 FREE Lives!)", Printed);
	}

	[Fact]
	public void NewGamePicXmlUpdateAndSharingDone()
	{
		Start();
		bool updated = false;
		GameConfigs2015.UpdateXMLEvent += () => updated = true;
		GameConfigs2015.ShouldUpdateXML = true;
		GameConfigs2015.mee.StartCoroutine(GameConfigs2015.loadImage("http://promo-api.example/images/icon.jpg"));
		Send("GameConfigs2015", "finishedSharingEvent", "");
		Assert.True(updated);
		Assert.Equal(64, GameConfigs2015.newGamePic.width);
		Assert.Equal(1, PlayerPrefs.GetInt("gplussharedone"));
	}

	class Scroller : MonoBehaviour
	{
		public string sent;
		/// <summary>
		/// Private, yet reached by SendMessage, since Host.Call looks up non-public methods too.
		/// </summary>
		void pluginAnalytics(string what) => sent = what;
	}

	[Fact]
	public void ExitImageClickOpensItsLink()
	{
		Start();
		// Named H_Scroller to receive the analytics message that the exit page click sends.
		var scroller = new GameObject("H_Scroller").AddComponent<Scroller>();
		Send("ExitPageImage", "OnMouseDown");
		Assert.Equal("exitpromo", scroller.sent);
		Assert.Contains("Phone opens market://details?id=com.bribevia.fruitpop", Printed);
	}

	[Fact]
	public void MenuLoadsOnceWhenTheAdImageFails()
	{
		string image = Path.Combine(data, "images", "menuad.jpg");
		File.Move(image, image + ".off");
		try
		{
			Start();
		}
		finally
		{
			File.Move(image + ".off", image);
		}
		// With the ad image missing, the ad stays hidden and the menu loads once.
		Assert.False(Loader.FgAds.activeSelf);
		Assert.Equal(1, MenuLoads);
	}

	[Fact]
	public void AdClickIsStoredAndOpensTheStore()
	{
		Start();
		Send("ImageLoader", "UrLFgGames");
		Assert.Contains("promo-api.example/apps/bribevia_clickstore.php?packageid=com.bribevia.jellyblast&from=menuad&gameno=101", Stored);
		Assert.Contains("Phone opens market://details?id=com.bribevia.jellyblast&referrer=com.bribevia.cakejam_menuad", Printed);
		Assert.Equal(1, MenuLoads);
		Start();
		// Set after Start, so it replaces the link loadXML took from the config.
		gameConfigs.menuAdClickLink = "https://cakejam.example/promo";
		Send("ImageLoader", "UrLFgGames");
		Assert.Contains("Phone opens https://cakejam.example/promo&referrer=com.bribevia.cakejam_menuad", Printed);
		Assert.Equal(2, MenuLoads);
	}

	[Fact]
	public void AdWithNoLinkJustClosesAndLoadsTheMenu()
	{
		Start();
		gameConfigs.menuAdClickLink = "";
		Send("ImageLoader", "UrLFgGames");
		// A destroyed object converts to false through Object's implicit bool.
		Assert.False(Loader.FgAds);
		Assert.Equal(0, Count("Phone opens"));
		Assert.Equal(1, MenuLoads);
	}

	[Fact]
	public void CloseButtonClosesTheAdAndLoadsTheMenu()
	{
		Start();
		Assert.Equal(0, Count("showUnityMsg"));
		// A tap near the top right of the 1280 by 720 stub screen.
		Tap(1200, 40);
		Assert.False(Loader.FgAds);
		Assert.Equal(1, MenuLoads);
	}

	[Fact]
	public void LeftCloseButtonTakesOnlyTapsOnTheLeft()
	{
		// Set before the first frame so the left-side button is used from the start.
		Start(() => Loader.closeButtonIsLeftSide = true);
		Tap(1200, 40);
		Assert.Equal(0, MenuLoads);
		Tap(150, 40);
		Assert.Equal(1, MenuLoads);
	}

	[Fact]
	public void MissingCloseButtonImageIsReported()
	{
		// Cleared before the first frame so the missing-image report runs then.
		Start(() => Loader.closeBtn = null);
		Assert.Contains("Warning: Hello...Pls add Close button image to the CloseBtn style in ImageLoader.cs", Printed);
		Assert.Contains("Phone calls com.example.passmsg.MainActivity.showUnityMsg(Check: Close Button In ImageLoader.)", Printed);
	}
}
