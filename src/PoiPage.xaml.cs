/*
 * Shows one point of interest as a modal page: a title, a description, a horizontal gallery of
 * images, an optional movie button and the first sound of the list with a play/pause button, a
 * slider and a time label. The constructor builds the download folders from the global base URL
 * and the chosen route id and starts the sound download at once. Images and the movie get real
 * URLs only when MyGlobals.live is set. The play button, the slider handlers, the end event and
 * leaving the page all set the shared flags sndIsPlaying and timerRunning, while StartMyTimer
 * polls the shared player every half second as long as timerRunning stays true.
 */
using System;
namespace Shuttle
{
 using System.IO;
 using System.Net.Http;
 using System.Collections.ObjectModel;
 using System.Collections.Generic;
 using System.Threading.Tasks;
 using Xamarin.Forms;
 using Xamarin.Forms.Xaml;
 using Plugin.SimpleAudioPlayer;
 using Plugin.DeviceOrientation;
 using Plugin.DeviceOrientation.Abstractions;
 
 [XamlCompilation(XamlCompilationOptions.Compile)]
 public partial class PoiPage : ContentPage
 {
  /// <summary>
  /// True from the moment a sound is requested until a pause, a drag, its end or leaving the page;
  /// the download step reads it to decide whether to start playing.
  /// </summary>
  public bool sndIsPlaying;
  private int idCaller;
  private MapPage mp;
  private string vidFile;
  private ISimpleAudioPlayer player;
  public bool timerRunning;
  /// <summary>
  /// A value of -1 hides the start-here button; any other value is handed back to the map page with
  /// the caller id.
  /// </summary>
  private int ordNr;
  public string sndsUrl;
  public string imgsUrl;
  public string movsUrl;
  public ObservableCollection<Img> Images { get; set; }
  
  public PoiPage(string title, string pimg, string LongDesc, IList<soundsArray> snds, IList<imagesArray> imgs, IList<moviesArray> movs, MapPage mapPage, int id, int orderNr)
  {
   InitializeComponent();
   Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
   CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
   timerRunning = false;
   Plugin.XamJam.Screen.Abstractions.ScreenSize ssize = Plugin.XamJam.Screen.CrossScreen.Current.Size;
   // Scales the slider from a 375-wide reference screen, so a width of 750 gives r = 2 and a
   // slider of 360.
   double r = ssize.Width / 375.0;
   sndSlide.WidthRequest = (180.0 * r);
   mp = mapPage;
   idCaller = id;
   vidFile = "";
   ordNr = orderNr;
   
   sndsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/sounds/";
   imgsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/images/";
   movsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/movies/";
   lblTitl.Text = title;
   
   

   this.Images = new ObservableCollection<Img>();
   string tmpUrl;
   for (int i = 0; i < imgs.Count; i++)
   {
    // Outside live mode each gallery item still exists but has an empty source.
    tmpUrl = "";
    if (MyGlobals.live)
    {
     tmpUrl = imgsUrl + imgs[i]._id;
    }
    Images.Add(
     new Img { src = tmpUrl }
    );
   }

   // The template binds each item's src to an image of fixed 190 height, which fits the 215-high
   // gallery.
   var dataTemplate = new DataTemplate(() =>
   {
    var stackLayout = new StackLayout();
    var image = new Image
    {
     Aspect = Aspect.AspectFit,
    };
    image.SetBinding(Image.SourceProperty, "src" );
    image.HorizontalOptions = LayoutOptions.Center;
    image.VerticalOptions = LayoutOptions.Center;
    image.HeightRequest = 190;
    stackLayout.Children.Add(image);
    return image;
   });
    cv.HeightRequest = 215;
    cv.ItemsSource = Images;
    cv.ItemTemplate = dataTemplate;
    cv.BackgroundColor = Color.FromHex("#eee");
    cv.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
    cv.IsScrollAnimated = false;
    cv.IsBounceEnabled = false;
   
   
   
   BtnShowMovie.IsVisible = false;
   if (movs.Count > 0)
   {
    BtnShowMovie.IsVisible = true;
    // The movie button shows whenever movies exist, but only the first movie gets a URL, and only
    // in live mode.
    if (MyGlobals.live)
    {
     vidFile = movsUrl + movs[0]._id;
    }
   } else
   {
    BtnShowMovie.IsVisible = false;
   }
   
   lblDesc.Text = LongDesc;
   if (ordNr > -1)
   {
    BtnStartHere.IsVisible = true;
   } else
   {
    BtnStartHere.IsVisible = false;
   }
   
   bottomSoundBar.IsVisible = false;
   
   // With no sounds, snds[0] throws and the catch leaves the sound bar hidden. A sound that
   // fails to load is caught inside startSoundAsync, which hides the bar again.
   try
   {
    string vst = sndsUrl + snds[0]._id;
   
    sndSlide.Maximum = 100.0;
    sndSlide.Minimum = 0.0;
    startSoundAsync(vst);
   }
   catch (Exception err)
   {
   }
  }
  
  
  /// <summary>
  /// Waits ten seconds, then swaps the gallery source from the Img collection to plain strings.
  /// </summary>
  public async void addImages(List<String> imgs)
  {
   await Task.Delay(10000);
   cv.ItemsSource =  imgs;
  }
  
  
  
  public async void btn_showVideo_Clicked(object sender, EventArgs e)
  {
   await Navigation.PushModalAsync(new VideoView(vidFile));
  }

  
  public async void btn_startHere_Clicked(object sender, EventArgs e)
  {
   // The pop is not awaited, so the map page is told of the new order while the page is still
   // closing.
   Navigation.PopModalAsync();
   mp.comingBackFromPoiNewOrder(idCaller, ordNr);
  }
  
  
  private void Back_Clicked2(object sender, EventArgs e)
  {
   // Resets the button and flag before closing; the player itself is stopped in OnDisappearing.
   sndBtnImg.Text = "▶";
   sndIsPlaying = false;
   Navigation.PopModalAsync();
   mp.comingBackFromPoi(idCaller);
  }
  
  
  
  public async void startSoundAsync(string filename)
  {
   bottomSoundBar.IsVisible = true;
   
   sndBtnImg.Text = "II";
   sndIsPlaying = true;
   // The player is assigned before the first await, so it is already set when the constructor
   // returns and OnAppearing can subscribe to its end event.
   player = CrossSimpleAudioPlayer.Current;
   // The download and load run off the UI thread, so the page is not blocked while the stream
   // opens. A pause or leaving the page during the download keeps the sound from starting.
   try
   {
    await Task.Run(async () => {
     var client = new HttpClient();
     Stream mp3 = await client.GetStreamAsync(filename);
     player.Load(mp3);
     if (sndIsPlaying)
     {
      player.Play();
     }
    });
   }
   catch (Exception)
   {
    bottomSoundBar.IsVisible = false;
    return;
   }
   // A pause during the download leaves the timer off.
   timerRunning = sndIsPlaying;
   StartMyTimer();
  }

  public void pauseSndClicked(object sender, EventArgs e)
  {
   // Android shows "►" for play and other platforms "▶", and resuming starts a new polling loop.
   if (sndIsPlaying)
   {
    player.Pause();
    if (MyGlobals.isAndroid)
    {
     sndBtnImg.Text = "►";
    } else
    {
     sndBtnImg.Text = "▶";
    }
    
    timerRunning = false;
    sndIsPlaying = false;
   } else
   {
    player.Play();
    sndBtnImg.Text = "||";
    timerRunning = true;
    sndIsPlaying = true;
    StartMyTimer();
   }
  }
  
  private async void StartMyTimer()
  {
   while (timerRunning == true)
   {
    await Task.Delay(500);
    // A pause, a drag or the end during the wait leaves the slider and the time as they are.
    if (timerRunning == false)
    {
     break;
    }
    // The slider works in percent, so 45 s into a 180 s sound gives 25.
    double perc = (Math.Round(player.CurrentPosition / player.Duration * 100.0));
    updateSndSlide(perc, player.CurrentPosition, player.Duration);
   }
  }
  
  public void updateSndSlide(double val, double curr, double max)
  {
   sndSlide.Value = val;
   // The label uses the minutes and seconds parts of each TimeSpan, so 75.4 s shows as 01:15 and
   // any whole hours are dropped.
   TimeSpan ts1 = TimeSpan.FromSeconds(curr);
   int minCurr = ts1.Minutes;
   int secsCurr = ts1.Seconds;
   string strMinCurr = createTimeStr(minCurr);
   string strSecsCurr = createTimeStr(secsCurr);
   
   TimeSpan ts = TimeSpan.FromSeconds(max);
   int minMax = ts.Minutes;
   int secsMax = ts.Seconds;
   
   string strMinMax = createTimeStr(minMax);
   string strSecsMax = createTimeStr(secsMax);
   
   soundLbl.Text = strMinCurr + ":" + strSecsCurr + " / " + strMinMax + ":" + strSecsMax;
   
   
   
  }
  private string createTimeStr(int t)
  {
   string tmp = t.ToString();
   // Pads one-digit values, so 7 becomes "07" and 12 stays "12".
   if (t < 10) {
    tmp = "0" +  tmp;
   }
   return tmp;
  }
  
  public void sliderTouchDown(object sender, EventArgs e)
  {
   player.Pause();
   // The timer stops while the finger drags, so its ticks don't move the slider back.
   timerRunning = false;
  }
  
  public void sliderTouchUp(object sender, EventArgs e)
  {
   PlaySoundFromSlider(sndSlide.Value);
  }
  
  public void PlaySoundFromSlider(double val)
  {
   // Turns the slider's percent back into seconds, so 30 on a 200 s sound seeks to 60 s.
   double pos = player.Duration * (val / 100.0);
   player.Seek(pos);
   // Plays as the play button does, so the button, the state and the timer follow.
   sndIsPlaying = false;
   pauseSndClicked(this, EventArgs.Empty);
  }

  public void soundEnded(object sender, EventArgs e)
  {
   // Passing zeros puts the slider at its start and the label at "00:00 / 00:00".
   updateSndSlide(0.0, 0.0, 0.0);
   if (MyGlobals.isAndroid)
   {
    sndBtnImg.Text = "►";
   } else
   {
    sndBtnImg.Text = "▶";
   }
   
   sndIsPlaying = false;
   timerRunning = false;
  }
 
  protected override void OnAppearing()
  {
   base.OnAppearing();
   CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait );
   // The shared player tells this page of the end of its sound only while the page is shown.
   if (player != null)
   {
    player.PlaybackEnded += soundEnded;
   }
   
   
  }
  protected override void OnDisappearing()
  {
   base.OnDisappearing();
   // Setting timerRunning to false ends any running polling loop at its next tick.
   timerRunning = false;
   if (MyGlobals.isAndroid)
   {
    sndBtnImg.Text = "►";
   }
   else
   {
    sndBtnImg.Text = "▶";
   }
   
   
   sndIsPlaying = false;
   // When the page had no sounds, the player was never assigned, and the catch absorbs the failed
   // unsubscribe and stop.
   try
   {
    player.PlaybackEnded -= soundEnded;
    player.Stop();
   }
   catch (Exception err)
   {
    
   }
  }
  
 
 }
}
