/*
 * Runs a tap-to-open egg game. A single persistent controller loads the toy catalogue (ToyData) in
 * Awake and gives each gameToys slot a random toy with its theme egg. The player taps the target
 * egg until it opens, which marks its toy opened; once every slot has been used, Win shows the win
 * panel, the star sequence and an interstitial ad. UISwitcher moves between the panels, and the
 * theme and toy grids are built as paged prefabs with open/total counts for each theme. Progress
 * is kept through DataStorage JSON files and PlayerPrefs, which are written on focus loss, on
 * destroy and on Escape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using GoogleMobileAds.Api;

public class ToyController : MonoBehaviour {

    public static ToyController instance = null;
    /// <summary>
    /// Static, so it outlives scene loads; once set, every later ToyController destroys itself in
    /// Awake.
    /// </summary>
    private static bool spawned = false;

    public TextAsset toysJSON;
    public Sprite[] toySprites;
    public Sprite[] eggSprites;
    public Sprite[] themeEggs;
    public Image[] gameAroundImages;
    /// <summary>
    /// Live catalogue: LoadToyInfo replaces it from the saved file or from toysJSON, and
    /// GenerateNewJSON rebuilds it.
    /// </summary>
    public ToyData toyGameData;

    /// <summary>
    /// One slot of the round. openedGameToy is set when the slot is claimed as the target
    /// (GetNoOpenedGameToy, NewEgg) and cleared for every slot in Win.
    /// </summary>
    [System.Serializable]
    public class GameToy
    {
        public Toy gameToy;
        public Image gameImage;
        public bool openedGameToy;
    }
    /// <summary>
    /// StartGame pairs each entry with gameAroundImages[i], so that array needs at least as many
    /// images as gameToys has entries.
    /// </summary>
    public GameToy[] gameToys = new GameToy[15];

    public Image targetImage;
    public Image targetImageEgg;
    public Image targetImageEggDop;
    public RectTransform toyTransform;

    /// <summary>
    /// Start reads the small size from targetImage's anchors and the big size from targetImageEgg's
    /// anchors; ResizeImage moves toyTransform between the two.
    /// </summary>
    private Vector2 normSizeMin;
    private Vector2 normSizeMax;
    private Vector2 bigSizeMin;
    private Vector2 bigSizeMax;

    private GameToy targetGameToy;
    private bool _isStartedGame = false;
    private bool _isWin = false;
    /// <summary>
    /// Taps on the current egg. With _countToOpenToy = 7, taps 1 to 6 crack the egg, tap 7 reveals
    /// the toy and tap 8 moves on to the next egg.
    /// </summary>
    private int _countClick = 0;
    /// <summary>
    /// TargetClick indexes eggSprites by the tap count, so eggSprites needs at least
    /// _countToOpenToy entries.
    /// </summary>
    public int _countToOpenToy = 7;

    public GameObject winPanel;
    public GameObject toysPanel;
    public GameObject gamePanel;
    public GameObject oneToyPanel;
    public GameObject themePanel;
    public GameObject ratePanel;
    public Image oneToyImage;
    public RectTransform listFotAllToys;
    public GameObject prefabGridToys;
    public RectTransform listFotAllThemes;
    public GameObject prefabGridThemes;

    public Image[] starImages;
    private int countWinsAllTime = 0;
    public Text winText;

    public AudioClip[] sounds;
    private AudioSource audioSource;
    /// <summary>
    /// Toy grid pages built by OpenGridWithToys, kept so the next call can destroy them first.
    /// </summary>
    private List<GameObject> obgToEraseToysGrid = new List<GameObject>();

    private InterstitialAd interstitial;
    private BannerView bannerView;

    private bool ratePressed = false;
    /// <summary>
    /// Raised by one on every SaveToyInfo call, so it counts saves rather than rounds.
    /// </summary>
    private int countPlays = 0;
    /// <summary>
    /// Set while ButtonToAllOpen(true) is held; Update uses it to time a 10-second hold.
    /// </summary>
    private bool timerForAllOpen = false;
    private float timerCount = 0;
    public ScrollSnap scrollSnapToysGrid;

    void OnDestroy()
    {
        // Only the live instance saves, so a duplicate destroyed in Awake never writes its unloaded
        // data over the player's.
        if (spawned && instance == this)
        {
            SaveToyInfo();
        }
    }

    /// <summary>
    /// Saving whenever focus is lost keeps progress even when the app is suspended and never
    /// destroyed.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus == false)
        {
            SaveToyInfo();
        }
    }   

    /// <summary>
    /// The static spawned flag lets only the first instance load data and survive scene changes;
    /// each later copy is destroyed at once.
    /// </summary>
    void Awake () {
        if (!spawned)
        {
            instance = this;
            spawned = true;
            LoadToyInfo();
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }
	
	void Start () {
        // Counters and the rate flag come from PlayerPrefs, while toy progress was already loaded
        // in Awake.
        countWinsAllTime = PlayerPrefs.GetInt("CountWinsAllTime", 0);
        countPlays = PlayerPrefs.GetInt("CountPlays", 0);
        ratePressed = PlayerPrefs.GetInt("RatePressed", 0) == 0 ? false : true;
        // Anchors must be read before any resize runs, because they become the fixed sizes that
        // ResizeImage lerps between.
        normSizeMin = targetImage.gameObject.GetComponent<RectTransform>().anchorMin;
        normSizeMax = targetImage.gameObject.GetComponent<RectTransform>().anchorMax;
        bigSizeMin = targetImageEgg.gameObject.GetComponent<RectTransform>().anchorMin;
        bigSizeMax = targetImageEgg.gameObject.GetComponent<RectTransform>().anchorMax;
        audioSource = gameObject.GetComponent<AudioSource>();
        // The banner is created before ShowHideBanner calls Show on it, because bannerView would
        // be null otherwise.
        RequestBanner();
        CreateGridThemes();
        StartGame();
        ShowHideBanner();
        // The rate prompt appears once more than three saves have happened and the player has not
        // yet pressed rate.
        if (countPlays > 3 && !ratePressed)
        {
            UISwitcher(8);
        }
    }

    /*    
     * 0 - WinPanel
     * 1 - GamePanel
     * 2 - ThemePanel from Game
     * 3 - ToyPanel from ThemePanel
     * 4 - OneToyPanel from ToyPanel
     * 5 - ToyPanel from OneToyPanel
     * 6 - ThemePanel from ToyPanel
     * 7 - GamePanel from ThemePanel
     * 8 - RatePanel
     * 9 - RatePanel -> GamePanel
     */

    void RequestInterstitial()
    {
        string adUnitID = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        // The previous ad is destroyed before a new one replaces it, because StartGame requests a
        // fresh interstitial every round.
        if (this.interstitial != null) this.interstitial.Destroy();
        this.interstitial = new InterstitialAd(adUnitID);
        this.interstitial.OnAdLoaded += HandleInterstitialLoaded;
        this.interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        this.interstitial.OnAdOpening += HandleInterstitialOpened;
        this.interstitial.OnAdClosed += HandleInterstitialClosed;
        this.interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;
        AdRequest request = new AdRequest.Builder().AddExtra("color_bg", "FF9000").Build();
        this.interstitial.LoadAd(request);
    }

    void RequestBanner()
    {
        string adUnitID = "YOUR_BANNER_AD_UNIT_ID";
        this.bannerView = new BannerView(adUnitID, AdSize.SmartBanner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();
        this.bannerView.LoadAd(request);
    }

    /// <summary>
    /// Shows the ad only when it has finished loading; otherwise nothing happens and the game goes
    /// on.
    /// </summary>
    void ShowAd()
    {
        if (interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }

    void ShowHideBanner(bool _show = true)
    {
        if (_show)
        {
            this.bannerView.Show();
        } else
        {
            this.bannerView.Hide();
        }
    }

    /// <summary>
    /// Maps sound ids to a clip and a volume. Ids 1 to 6 follow the tap count in TargetClick, 7 is
    /// the reveal and 8 is the star or unlock sound; sounds needs at least six clips.
    /// </summary>
    public void PlaySound(int s)
    {
        switch (s)
        {
            case 0:
                audioSource.PlayOneShot(sounds[0], 1);
                break;
            case 1:
                audioSource.PlayOneShot(sounds[1], 0.7f);
                break;
            case 2:
                audioSource.PlayOneShot(sounds[1], 1);
                break;
            case 3:
                audioSource.PlayOneShot(sounds[2], 0.7f);
                break;
            case 4:
                audioSource.PlayOneShot(sounds[2], 1);
                break;
            case 5:
                audioSource.PlayOneShot(sounds[2], 0.85f);
                break;
            case 6:
                audioSource.PlayOneShot(sounds[3], 1);
                break;
            case 7:
                audioSource.PlayOneShot(sounds[4], 1);
                break;
            case 8:
                audioSource.PlayOneShot(sounds[5], 1);
                break;
            default:
                break;
        }
    }

    public void DelayUISwitcher(int uid)
    {
        StartCoroutine(IEDelayUISwitcher(uid));
    }

    /// <summary>
    /// Waits half a second before switching, so a click sound or animation can play first.
    /// </summary>
    public IEnumerator IEDelayUISwitcher(int uid) {
        yield return new WaitForSeconds(0.5f);
        UISwitcher(uid);
    }

    public void UISwitcher(int uid) {
        switch (uid)
        {
            case 0:
                winPanel.SetActive(true);
                gamePanel.SetActive(false);
                StartCoroutine(ShowHideStar());
                break;
            case 1:
                gamePanel.SetActive(true);
                winPanel.SetActive(false);
                // StartGame runs before the click count and win flag are reset, giving the next
                // round fresh slots and a new target egg.
                StartGame();
                _countClick = 0;
                _isWin = false;
                targetImageEgg.enabled = true;
                StartCoroutine(ShowHideStar(false));
                break;
            case 2:
                themePanel.SetActive(true);
                gamePanel.SetActive(false);
                ReNewOpenedToyCount();
                break;
            case 3:
                themePanel.SetActive(false);
                toysPanel.SetActive(true);
                // Runs the scroll snap's Awake again after the toy panel becomes active and the
                // pages have been rebuilt.
                scrollSnapToysGrid.Awake();
                break;
            case 4:
                toysPanel.SetActive(false);
                oneToyPanel.SetActive(true);
                break;
            case 5:
                toysPanel.SetActive(true);
                oneToyPanel.SetActive(false);
                break;
            case 6:
                themePanel.SetActive(true);
                toysPanel.SetActive(false);
                break;
            case 7:
                themePanel.SetActive(false);
                gamePanel.SetActive(true);
                break;
            case 8:
                ratePanel.SetActive(true);
                gamePanel.SetActive(false);
                break;
            case 9:
                ratePanel.SetActive(false);
                gamePanel.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Both answers close the rate panel; only a positive answer sets ratePressed, which
    /// SaveToyInfo stores, and opens the store page.
    /// </summary>
    public void RateButton(bool rate)
    {
        if (rate)
        {
            UISwitcher(9);
            ratePressed = true;
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.Lorbelio.SurpriseEggsGirls");            
        } else
        {
            UISwitcher(9);
        }
    }
    
    public void OpenOneToy(RectTransform rectObj)
    {
        // Copies the tint as well, so an unopened toy still appears as a black silhouette when
        // enlarged.
        oneToyImage.sprite = rectObj.GetComponent<Image>().sprite;
        oneToyImage.color = rectObj.GetComponent<Image>().color;
        UISwitcher(4);
    }

    /// <summary>
    /// Builds paged toy grids for one theme. Each page holds 25 images (indices 0 to 24), so 30
    /// toys give one full page and a second page with 5.
    /// </summary>
    public void OpenGridWithToys(RectTransform tranObj)
    {
        // The theme is the name of the button's parent, which CreateGridThemes renamed to the
        // theme.
        string themeName = tranObj.parent.name;
        // Pages from the previous theme are destroyed first, so grids never pile up.
        for (int i = obgToEraseToysGrid.Count - 1; i >= 0; i--)
        {
            Destroy(obgToEraseToysGrid[i]);
        }
        obgToEraseToysGrid = new List<GameObject>();
        List<Toy> toysList = toyGameData.GetToysByTheme(themeName);
        int _toyInd = 0;
        GameObject gridObj = Instantiate(prefabGridToys);
        obgToEraseToysGrid.Add(gridObj);
        RectTransform gridRect = gridObj.GetComponent<RectTransform>();
        gridRect.SetParent(listFotAllToys, false);
        Image[] gridImages = gridObj.GetComponentsInChildren<Image>();
        for (int i = 0; i < toysList.Count; i++)
        {
            if (_toyInd > 24)
            {
                gridObj = Instantiate(prefabGridToys);
                obgToEraseToysGrid.Add(gridObj);
                gridRect = gridObj.GetComponent<RectTransform>();
                gridRect.SetParent(listFotAllToys, false);
                gridImages = gridObj.GetComponentsInChildren<Image>();
                _toyInd = 0;
            }
            gridImages[_toyInd].enabled = true;
            gridImages[_toyInd].sprite = GetSpriteByName(toysList[i].toyName);
            // Unopened toys are tinted black so that only their outline shows.
            gridImages[_toyInd].color = toysList[i].toyOpened ? Color.white : Color.black;
            if (gridImages[_toyInd].name == "SectionToy")
            {
                Button btn = gridImages[_toyInd].GetComponent<Button>();
                // btn is declared inside the loop, so each delegate captures its own button.
                btn.onClick.AddListener(delegate { OpenOneToy(btn.GetComponent<RectTransform>()); });
            }
            _toyInd++;
        }
        UISwitcher(3);
    }

    /// <summary>
    /// Assumes the Text components under listFotAllThemes are in the same order as GetListThemes,
    /// as CreateGridThemes laid them out; it updates only the count labels.
    /// </summary>
    public void ReNewOpenedToyCount()
    {
        List<string> themes = toyGameData.GetListThemes();
        Text[] listOfText = listFotAllThemes.GetComponentsInChildren<Text>();
        for (int i = 0; i < themes.Count; i++)
        {
            int countOpen = toyGameData.GetCountOpenedByTheme(themes[i]);
            int countTotal = toyGameData.GetCountByTheme(themes[i]);
            string strToShow = countOpen + "/" + countTotal;
            listOfText[i].text = strToShow;
        }
    }

    /// <summary>
    /// Fills theme pages of four sections each, for example 6 themes give one full page and a
    /// second page with 2. Each section is renamed to its theme, gets an open/total label such as
    /// "3/12", and its "Back" button opens that theme's toy grid.
    /// </summary>
    public void CreateGridThemes()
    {
        int _sectionInd = 0;
        List<string> themes = toyGameData.GetListThemes();
        GameObject gridObj = Instantiate(prefabGridThemes);
        RectTransform gridRect = gridObj.GetComponent<RectTransform>();
        gridRect.SetParent(listFotAllThemes, false);
        RectTransform[] gridRects = gridObj.GetComponentsInChildren<RectTransform>();
        // Sections are found by the "Section" tag in hierarchy order, and collection stops after
        // four.
        RectTransform[] arrSections = new RectTransform[4];
        int _countOfSection = 0;
        for (int i = 0; i < gridRects.Length; i++)
        {
            if (gridRects[i].CompareTag("Section"))
            {
                arrSections[_countOfSection] = gridRects[i];
                _countOfSection++;
            }
            if (_countOfSection >= arrSections.Length) break;
        }
        for (int i = 0; i < themes.Count; i++)
        {
            if (_sectionInd > 3)
            {
                gridObj = Instantiate(prefabGridThemes);
                gridRect = gridObj.GetComponent<RectTransform>();
                gridRect.SetParent(listFotAllThemes, false);
                gridRects = gridObj.GetComponentsInChildren<RectTransform>();
                arrSections = new RectTransform[4];                
                _countOfSection = 0;
                for (int j = 0; j < gridRects.Length; j++)
                {
                    if (gridRects[j].CompareTag("Section"))
                    {
                        arrSections[_countOfSection] = gridRects[j];
                        _countOfSection++;
                    }
                    if (_countOfSection >= arrSections.Length) break;
                }
                _sectionInd = 0;
            }
            arrSections[_sectionInd].name = themes[i];
            int countOpen = toyGameData.GetCountOpenedByTheme(themes[i]);
            int countTotal = toyGameData.GetCountByTheme(themes[i]);
            string strToShow = countOpen + "/" + countTotal;
            Text txt = arrSections[_sectionInd].GetComponentInChildren<Text>();
            if (txt != null)
            {
                txt.enabled = true;
                txt.text = strToShow;
            }            
            Image[] imgs = arrSections[_sectionInd].GetComponentsInChildren<Image>();
            int _ind = 1;
            for (int j = 0; j < imgs.Length; j++)
            {
                if (imgs[j].name == "Back")
                {
                    Button btn = imgs[j].GetComponent<Button>();
                    btn.onClick.AddListener(delegate { OpenGridWithToys(btn.GetComponent<RectTransform>()); });
                }
                imgs[j].enabled = true;
                // Image slots without a sprite are filled in turn with sprites named "<theme>-1",
                // "<theme>-2" and so on; a slot whose sprite does not exist is hidden.
                if (imgs[j].sprite == null)
                {
                    Sprite checkSprite = GetSpriteByName(themes[i] + "-" + _ind);
                    if (checkSprite != null)
                    {
                        imgs[j].enabled = true;
                        imgs[j].sprite = checkSprite;
                    } else
                    {
                        imgs[j].enabled = false;
                    }
                    _ind++;
                }
            }
            _sectionInd++;
        }
    }

    /// <summary>
    /// Retints every enabled image in the toy grid by looking up the toy named by its sprite;
    /// images that match no toy keep their colour.
    /// </summary>
    public void RecheckAllToysForShow()
    {
        Image[] imgs = listFotAllToys.gameObject.GetComponentsInChildren<Image>();
        for (int i = 0; i < imgs.Length; i++)
        {
            if (imgs[i].enabled)
            {
                Toy _toy = toyGameData.GetToyByName(imgs[i].sprite.name);
                if (_toy != null)
                {
                    imgs[i].color = _toy.toyOpened ? Color.white : Color.black;
                }
            }
        }
    }

    /// <summary>
    /// Moves the anchors toward the stored big or normal size over t seconds. With t = 0.2, after
    /// 0.1 s the anchors are halfway. If t is 0 or less, the anchors jump straight to the target,
    /// and any targetSize other than "big" or "norm" leaves them unchanged.
    /// </summary>
    IEnumerator ResizeImage(RectTransform rectTransform, string targetSize, float t = 0.2f)
    {
        float startTime = Time.time;
        Vector2 startMin = rectTransform.anchorMin;
        Vector2 startMax = rectTransform.anchorMax;
        if (targetSize == "big")
        {
            if (t > 0f)
            {
                while (Time.time < startTime + t)
                {
                    rectTransform.anchorMin = Vector2.Lerp(startMin, bigSizeMin, (Time.time - startTime) / t);
                    rectTransform.anchorMax = Vector2.Lerp(startMax, bigSizeMax, (Time.time - startTime) / t);
                    yield return null;
                }
            }
            // Setting the anchors exactly after the loop makes the last frame land on the target,
            // since the lerp fraction may stop short of 1.
            rectTransform.anchorMin = bigSizeMin;
            rectTransform.anchorMax = bigSizeMax;
        }
        else if (targetSize == "norm")
        {
            if (t > 0f)
            {
                while (Time.time < startTime + t)
                {
                    rectTransform.anchorMin = Vector2.Lerp(startMin, normSizeMin, (Time.time - startTime) / t);
                    rectTransform.anchorMax = Vector2.Lerp(startMax, normSizeMax, (Time.time - startTime) / t);
                    yield return null;
                }
            }
            rectTransform.anchorMin = normSizeMin;
            rectTransform.anchorMax = normSizeMax;
        }
    }

    /// <summary>
    /// Finds the egg sprite whose name equals the toy's themeEgg, and falls back to eggSprites[0]
    /// when none matches.
    /// </summary>
    private Sprite GetThemeEgg(GameToy gameToyForEgg)
    {
        string theme = gameToyForEgg.gameToy.themeEgg;
        for (int i = 0; i < themeEggs.Length; i++)
        {
            if (themeEggs[i].name == theme)
            {
                return themeEggs[i];
            }
        }
        return eggSprites[0];
    }

    /// <summary>
    /// Gives each slot a random toy. Toys can repeat, because GetRandomToy draws with replacement.
    /// The first unclaimed slot then becomes the target, and a new interstitial is requested.
    /// </summary>
    private void StartGame() {
        for (int i = 0; i < gameToys.Length; i++)
        {
            gameToys[i].gameImage = gameAroundImages[i];
            gameToys[i].gameToy = toyGameData.GetRandomToy();
            gameToys[i].gameImage.sprite = GetThemeEgg(gameToys[i]);
        }
        targetGameToy = GetNoOpenedGameToy();
        targetImageEgg.sprite = GetThemeEgg(targetGameToy);
        targetImage.sprite = GetSpriteByName(targetGameToy.gameToy.toyName);
        _isStartedGame = true;
        RequestInterstitial();
    }

    private Sprite GetSpriteByName(string toyName)
    {
        for (int i = 0; i < toySprites.Length; i++)
        {
            if (toySprites[i].name == toyName)
            {
                return toySprites[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Claims the first slot that is not yet used, marking it so it is not picked again; it returns
    /// null once all slots are used, and NewEgg treats that as a win.
    /// </summary>
    private GameToy GetNoOpenedGameToy()
    {
        for (int i = 0; i < gameToys.Length; i++)
        {
            if (!gameToys[i].openedGameToy)
            {
                gameToys[i].openedGameToy = true;
                return gameToys[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The first tap before any round has started only starts the game. After a win, taps are
    /// ignored until UISwitcher(1) clears _isWin.
    /// </summary>
    public void TargetClick() {
        if (!_isStartedGame)
        {
            StartGame();
            return;
        }
        if (_isWin) return;
        _countClick++;
        if (_countClick > _countToOpenToy)
        {
            _countClick = 0;
            StartCoroutine(ResizeImage(toyTransform, "norm", 0));
            NewEgg();
            if (!_isWin)
            {
                targetImageEgg.enabled = true;
                targetImageEgg.sprite = GetThemeEgg(targetGameToy);
            }
        } else if (_countClick == _countToOpenToy - 1)
        {
            // The tap before the reveal also shows the extra egg layer (targetImageEggDop).
            targetImageEggDop.enabled = true;
            PlaySound(_countClick);
            targetImageEgg.sprite = eggSprites[_countClick];
        }
        else if (_countClick == _countToOpenToy)
        {
            // The reveal tap enlarges the toy, swaps the slot's egg for the toy sprite and marks
            // the toy opened in the catalogue.
            StartCoroutine(ResizeImage(toyTransform, "big", 0.1f));
            PlaySound(7);
            targetGameToy.gameImage.sprite = GetSpriteByName(targetGameToy.gameToy.toyName);
            targetGameToy.gameToy.toyOpened = true;
            targetGameToy.openedGameToy = true;
            targetImageEggDop.enabled = false;
            targetImageEgg.enabled = false;
        }
        else
        {
            PlaySound(_countClick);
            targetImageEgg.sprite = eggSprites[_countClick];
        }
    }

    /// <summary>
    /// ind 99 means the next unclaimed slot; any other value is a slot the player chose. Changing
    /// eggs before the reveal releases the current slot so that it can be claimed again later.
    /// </summary>
    public void NewEgg(int ind = 99)
    {
        if (ind == 99)
        {
            targetGameToy = GetNoOpenedGameToy();
            if (targetGameToy == null)
            {
                Win();
            }
            else
            {
                targetImage.sprite = GetSpriteByName(targetGameToy.gameToy.toyName);
            }
        } else
        {
            // A slot that is already claimed or opened cannot be chosen again.
            if (gameToys[ind].openedGameToy)
            {
                return;
            } else
            {
                if (_countClick < _countToOpenToy)
                {
                    targetGameToy.openedGameToy = false;
                }
                _countClick = 0;
                StartCoroutine(ResizeImage(toyTransform, "norm", 0));
                targetGameToy = gameToys[ind];
                targetGameToy.openedGameToy = true;
                targetImageEgg.enabled = true;
                targetImageEgg.sprite = GetThemeEgg(targetGameToy);
                targetImage.sprite = GetSpriteByName(targetGameToy.gameToy.toyName);
            }
        }
    }

    /// <summary>
    /// Clears the claim flag on every slot so that the next StartGame can claim them again, then
    /// shows the win panel.
    /// </summary>
    private void Win()
    {
        ShowAd();
        countWinsAllTime++;
        toyGameData.EraseSelecter();
        for (int i = 0; i < gameToys.Length; i++)
        {
            if (gameToys[i].openedGameToy)
            {
                gameToys[i].openedGameToy = false;
            }
        }
        _isWin = true;
        UISwitcher(0);
    }

    private IEnumerator ShowHideStar(bool _show = true)
    {
        if (_show)
        {
            // The level number is the total count of wins, which is kept across sessions in
            // PlayerPrefs.
            winText.text = "Level " + countWinsAllTime + "\n Done!";
            for (int i = 0; i < starImages.Length; i++)
            {
                // With show set, one star appears every 0.5 s with sound 8; without it, one star
                // is hidden per frame.
                yield return new WaitForSeconds(0.5f);
                starImages[i].enabled = true;
                PlaySound(8);
            }
        } else
        {
            for (int i = 0; i < starImages.Length; i++)
            {
                yield return null;
                starImages[i].enabled = false;
            }
        }
    }

    public void ButtonToAllOpen(bool yesOrNot)
    {
        timerForAllOpen = yesOrNot;
    }

    /// <summary>
    /// While the unlock button is held for more than 10 seconds, every toy is marked opened;
    /// releasing the button resets the timer. The keys below are debug shortcuts that work only in
    /// the editor.
    /// </summary>
    void Update() {
        if (timerForAllOpen)
        {
            timerCount += Time.deltaTime;
            if (timerCount > 10)
            {
                toyGameData.AllToyOpen();
                PlaySound(8);
            }
        } else if (!timerForAllOpen && timerCount > 0)
        {
            timerCount = 0;
        }

        if (Application.isEditor && Input.GetKeyDown(KeyCode.L))
        {
            LoadToyInfo();
        } else if (Application.isEditor && Input.GetKeyDown(KeyCode.S))
        {
            SaveToyInfo();
        } else if (Application.isEditor && Input.GetKeyDown(KeyCode.Space))
        {
            StartGame();
        } else if (Application.isEditor && Input.GetKeyDown(KeyCode.D))
        {
            DataStorage.RemoveData();
        }
        else if (Application.isEditor && Input.GetKeyDown(KeyCode.J))
        {
            GenerateNewJSON();
        }
        else if (Application.isEditor && Input.GetKeyDown(KeyCode.T))
        {
            CreateGridThemes();
        }
        // Data is saved before quitting, because Quit may not leave time for focus or destroy
        // callbacks to run.
        if (Input.GetKey(KeyCode.Escape))
        {
            SaveToyInfo();
            Application.Quit();
        }
        
    }

    /// <summary>
    /// Rebuilds the catalogue from every toy sprite, with nothing opened, takes each theme from the
    /// name prefix and overwrites the saved file.
    /// </summary>
    void GenerateNewJSON()
    {
        toyGameData = new ToyData();
        for (int i = 0; i < toySprites.Length; i++)
        {
            Toy _t = new Toy();
            _t.toyName = toySprites[i].name;
            _t.toyOpened = false;
            _t.toySelected = false;
            toyGameData.AddToy(_t);
        }
        toyGameData.ReNewThemeForAll();
        DataStorage.SaveToFile(toyGameData, StorageMethod.JSON);
    }

    /// <summary>
    /// Load order is the saved file first, then the toysJSON asset; if neither exists, the
    /// serialized toyGameData is kept and no migration runs.
    /// </summary>
    void LoadToyInfo()
    {
        if (DataStorage.CheckFile(StorageMethod.JSON))
        {
            toyGameData = DataStorage.LoadFromFIle<ToyData>(StorageMethod.JSON);
        } else if (toysJSON)
        {
            toyGameData = DataStorage.LoadFromTextAsset<ToyData>(StorageMethod.JSON, toysJSON);
        } else
        {
            return;
        }
        // Opened flags from an old-format save are merged into the current data by toy name, after
        // which the old file is deleted so the merge runs only once.
        if (DataStorage.OldCheckFile(StorageMethod.JSON))
        {
            ToyData tempToyData = DataStorage.OldLoadFromFIle<ToyData>(StorageMethod.JSON);
            for (int i = 0; i < tempToyData.toyData.Count; i++)
            {
                // Find returns null for a name missing from the current data; such a toy is skipped.
                Toy toy = toyGameData.toyData.Find(x => x.toyName == tempToyData.toyData[i].toyName);
                if (toy != null) toy.toyOpened = tempToyData.toyData[i].toyOpened;
            }
            tempToyData = null;
            DataStorage.OldRemoveFile(StorageMethod.JSON);
        }
    }

    void SaveToyInfo()
    {
        // Besides saving, this call also raises countPlays.
        DataStorage.SaveToFile(toyGameData, StorageMethod.JSON);
        PlayerPrefs.SetInt("CountWinsAllTime", countWinsAllTime);
        countPlays++;
        PlayerPrefs.SetInt("CountPlays", countPlays);
        PlayerPrefs.SetInt("RatePressed", ratePressed ? 1 : 0);
    }

    public void HandleInterstitialLoaded(object sender, System.EventArgs args)
    {
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
    }

    public void HandleInterstitialOpened(object sender, System.EventArgs args)
    {
    }

    void HandleInterstitialClosing(object sender, System.EventArgs args)
    {
    }

    public void HandleInterstitialClosed(object sender, System.EventArgs args)
    {
    }

    public void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
    {
    }
}

/// <summary>
/// One toy of the catalogue: its sprite's name, its theme egg, and whether it has been found.
/// </summary>
[System.Serializable]
public class Toy
{
    public string toyName;
    public string themeEgg;
    public bool toyOpened;
    public bool toySelected;
}

[System.Serializable]
public class ToyData
{
    /// <summary>
    /// This list is the serialized catalogue; its order sets theme order and grid order.
    /// </summary>
    public List<Toy> toyData = new List<Toy>();

    public ToyData()
    {
        toyData = new List<Toy>();
    }

    public void AddToy(Toy toy)
    {
        toyData.Add(toy);
    }

    public void RemoveToy(Toy toy)
    {
        if (toyData.Contains(toy))
        {
            toyData.Remove(toy);
        }
    }

    public Toy GetToyByName(string toyName)
    {
        for (int i = 0; i < toyData.Count; i++)
        {
            if (toyData[i].toyName == toyName)
            {
                return toyData[i];
            }
        }
        return null;
    }

    public int GetLenght()
    {
        return toyData.Count;
    }

    /// <summary>
    /// Returns the live list itself, so changes made by callers affect the catalogue.
    /// </summary>
    public List<Toy> GetToys()
    {
        return toyData;
    }

    public List<Toy> GetToysByTheme(string theme)
    {
        List<Toy> toysByTheme = new List<Toy>();
        for (int i = 0; i < toyData.Count; i++)
        {
            if (toyData[i].themeEgg == theme)
            {
                toysByTheme.Add(toyData[i]);
            }
        }
        return toysByTheme;
    }

    public List<Toy> GetOpenedToys(bool opened)
    {
        List<Toy> toysOpened = new List<Toy>();
        for (int i = 0; i < toyData.Count; i++)
        {
            if (toyData[i].toyOpened == opened)
            {
                toysOpened.Add( toyData[i] );
            }
        }
        return toysOpened;
    }

    /// <summary>
    /// Themes are listed in the order each first appears in toyData, without duplicates; the order
    /// of the grid pages depends on this.
    /// </summary>
    public List<string> GetListThemes()
    {
        List<string> lstThemes = new List<string>();

        for (int i = 0; i < toyData.Count; i++)
        {
            string _tmpTheme = toyData[i].themeEgg;
            if (!lstThemes.Contains(_tmpTheme))
            {
                lstThemes.Add(_tmpTheme);
            }
        }

        return lstThemes;
    }

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes its upper bound, so every index is
    /// valid; the list needs at least one toy.
    /// </summary>
    public Toy GetRandomToy()
    {
        return toyData[Random.Range(0, toyData.Count)];
    }

    public void EraseSelecter()
    {
        for (int i = 0; i < toyData.Count; i++)
        {
            toyData[i].toySelected = false;
        }
    }

    /// <summary>
    /// Sets each toy's theme to the part of its name before the first '-', for example "Farm-3"
    /// gives "Farm"; a name without '-' becomes its own theme.
    /// </summary>
    public void ReNewThemeForAll()
    {
        for (int i = 0; i < toyData.Count; i++)
        {
            string[] _tempStr = toyData[i].toyName.Split('-');
            toyData[i].themeEgg = _tempStr[0];
        }
    }

    public int GetCountOpenedByTheme(string theme)
    {
        int _count = 0;
        for (int i = 0; i < toyData.Count; i++)
        {
            if (toyData[i].themeEgg == theme && toyData[i].toyOpened)
            {
                _count++;
            }
        }
        return _count;
    }

    public int GetCountByTheme(string theme)
    {
        int _count = 0;
        for (int i = 0; i < toyData.Count; i++)
        {
            if (toyData[i].themeEgg == theme)
            {
                _count++;
            }
        }
        return _count;
    }

    /// <summary>
    /// Sets every toy to the given state; Update calls it with the default value, true.
    /// </summary>
    public void AllToyOpen(bool yesOrNot = true)
    {
        for (int i = 0; i < toyData.Count; i++)
        {
            toyData[i].toyOpened = yesOrNot;
        }
    }

}
