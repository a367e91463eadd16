/*
 * Downloads the shuttle tour list when the page is built and turns it into tappable frames that
 * open a detail view for one tour. The constructor sets the platform flag and base URLs in
 * MyGlobals, then starts GetExportedRoutes. When the download finishes, that method hides the
 * loading frame and passes the tours to ListExportedRoutes, which sorts them and builds the
 * frames. The tours field is null until that download succeeds, and the map button checks for
 * this. A geolocator handler keeps the latest position in two fields.
 */
using Xamarin.Forms;
using Plugin.XamJam.Screen;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Plugin.DeviceOrientation;
using Xamarin.Forms.PlatformConfiguration;
using Plugin.DeviceOrientation.Abstractions;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace Shuttle {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuttlePage : ContentPage {
        
        ShuttlePage mainW;
        List<string> folderNames;
        List<Exhibition> featured;

        /// <summary>
        /// tours keeps the server's order; ListExportedRoutes sorts a separate list, so this field
        /// is never reordered.
        /// </summary>
        public List<Tour> oldieRoutes;
        public List<Tour> tours;

        String routesUrl;
        /// <summary>
        /// These hold the last position reported by geolocator_PositionChanged and are 0 until the
        /// first event arrives.
        /// </summary>
        double myLat, myLng;
    
        public ShuttlePage() {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);   // så att iOS kan visa notch i appen
            DeviceDisplay.KeepScreenOn = true;
             
            MyGlobals.isAndroid = false;
            // The platform is compared by its string form, so only an exact "Android" sets the
            // flag.
            if (DeviceInfo.Platform.ToString()  == "Android") {    // Kolla om vi kör på Android
               MyGlobals.isAndroid = true;
            };

            mainW = this;
            
            // Image paths in ListExportedRoutes are built as this prefix + tourId + "/images/" +
            // guideImage.
            MyGlobals.mainFileUrl = MyGlobals.serverUrl("https://media.example/shuttle/");      // Base url for audio and exhibition files
            routesUrl = MyGlobals.serverUrl("https://routes-api.example/allroutes");           // base url for downloading routes from server

            MyGlobals.live = false;

            try {
                // GetExportedRoutes is async void, so this catch only sees exceptions thrown
                // before its first await; a download or parse failure comes later, is caught there
                // and leaves the loading frame showing.
                GetExportedRoutes();
            } catch (Exception e) {

            };
        }

        public async void GetExportedRoutes() {

            try {
                HttpClient c = new HttpClient();
                var r = await c.GetStringAsync(routesUrl);
                // The response is wrapped so it becomes an object whose tours property maps onto
                // RootTours.tours; for example "[{...},{...}]" becomes "{ 'tours'
                // :[{...},{...}]}". Newtonsoft accepts the single-quoted name.
                string s = "{ 'tours' :";
                string e = "}";

                RootTours list = JsonConvert.DeserializeObject<RootTours>(s + r + e);   // Deserialize the Json data from server into custom RootTours>Tour
                tours = list.tours;
            } catch (Exception) {
                // On any download or parse error the method returns here, so tours keeps its
                // previous value, which is null on the first load.
                return;
            }

            // These UI changes run after the await and depend on the continuation resuming on the
            // UI thread that called this from the constructor.
            actInd.IsRunning = false;           // Stoppa laddningsmeddelandet
            loadFrame.IsVisible = false;
            ListExportedRoutes(tours);
        }

        public async void ListExportedRoutes(List<Tour> li) {          // Create listObject>Exhibitions

            // One recognizer is shared by every frame; the sender tells which frame was tapped,
            // and its ClassId holds that tour's index in the sorted list.
            var tapGestureRecognizerExhibition = new TapGestureRecognizer();
            tapGestureRecognizerExhibition.Tapped += async (s, ev) => {
                Frame c = (Frame)s;
                // The lambda captures the variable li, not its value; li is reassigned to the
                // sorted list before any tap, so this index matches the i used for ClassId.
                Tour t = li[int.Parse(c.ClassId)];
                // Disabling the frame while the modal page is pushed stops a quick second tap from
                // pushing it twice. The frame is re-enabled once the push completes, not when the
                // modal page closes.
                c.IsEnabled = false;
                 await Navigation.PushModalAsync(new InfoRouteView(t));
                c.IsEnabled = true;

            };

            // OrderBy reads titles.sv, so every tour needs a non-null titles object or the sort
            // throws.
            li = li.OrderBy(o => o.titles.sv).ToList();     // Order by SwedishTitles

            for (int i = 0; i < li.Count; i++) {

                 // Tours with one of these five fixed ids get an extra large image card in fl;
                 // they still get the plain row added below.
                 if(li[i]._id == "5f5a5b9b8ab17f10c340d796" || li[i]._id == "5f8488a120eefae6f2f5c81d" || li[i]._id == "5f86fb8bb9eda183d0fd2383" || li[i]._id == "5fa81366112a7741c1a6da61" || li[i]._id == "5fa9b962112a7741c1a6daca") {
                    
                    
                    Frame fOldies = new Frame {
                        ClassId = i.ToString(),
                        BackgroundColor = Color.FromHex("#eeeeee"),
                        Margin = new Thickness(10,0,0,0),
                        WidthRequest = 240,
                        Padding = new Thickness(5,5,5,5),
                        HasShadow = false,
                    };
                    StackLayout stackLOldies = new StackLayout();
                    Grid g = new Grid();

                    Image oldieImg = new Image();
                    try {
                        // The string is turned into an ImageSource implicitly; the empty catch
                        // leaves the image blank if that conversion fails.
                        oldieImg.Source = MyGlobals.mainFileUrl + li[i].tourId + "/images/" + li[i].guideImage;
                    } catch(Exception e) {

                    }
                    oldieImg.HeightRequest = 150;
                    oldieImg.Aspect = Aspect.AspectFill;
                    
                    // Both labels share the grid's single cell with the image. This gray, slightly
                    // larger copy sits behind the white one as a shadow, so the title stays
                    // readable over the photo.
                    Label oldieLabelBack = new Label {
                        Text = li[i].titles.sv,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.Gray,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 22.5,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(10,0,10,0)
                    };


                    Label oldieLabelFront = new Label {
                        Text = li[i].titles.sv,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.White,
                        FontSize = 22,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(10,0,10,0),
                    };

                    g.Children.Add(oldieImg);
                    g.Children.Add(oldieLabelBack);
                    g.Children.Add(oldieLabelFront);

                    Label oldieGuideLabel = new Label {
                            Text = li[i].guideArea,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            TextColor = Color.Gray
                    };

                    stackLOldies.Children.Add(g);

                    stackLOldies.Children.Add(oldieGuideLabel);

                    fOldies.Content = stackLOldies;
                    fOldies.GestureRecognizers.Add(tapGestureRecognizerExhibition);
                    fl.Children.Add(fOldies);
                }

                // Every tour, including those with a card above, gets one plain row in stUtst.
                // ClassId is the index into the sorted list.
                Frame f1 = new Frame {
                    ClassId = i.ToString(),
                    HasShadow = false,
                    Margin = new Thickness(0, 7, 0, 0),                    
                    Padding = new Thickness(10, 12, 10, 12),
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                };

                Label exLabel = new Label {
                    Text = li[i].titles.sv,
                    TextColor = Color.FromHex("#333333"),
                    FontSize = 20,
                };

                f1.Content = exLabel;
                f1.GestureRecognizers.Add(tapGestureRecognizerExhibition);      // Each clickable Exhibition
                stUtst.Children.Add(f1);
            }
        }

        /// <summary>
        /// An active listener is stopped first; a new position is then requested about every 2000
        /// ms with a minimum distance of 0 and a desired accuracy of 50.
        /// </summary>
        public void startGps() {
            var locator = Plugin.Geolocator.CrossGeolocator.Current;
            if (locator.IsListening) {
                locator.StopListeningAsync();
            };
            locator.DesiredAccuracy = 50;
            locator.PositionChanged += geolocator_PositionChanged;
            locator.StartListeningAsync(TimeSpan.FromMilliseconds(2000), 0);
        }

        void geolocator_PositionChanged(object sender, PositionEventArgs e) {
            myLat = e.Position.Latitude;
            myLng = e.Position.Longitude;
        }

        // Get list of Featured exhibitions
        public async void GetFeatured() {

            // The URL is MyGlobals.mainUrl followed by "routes.json"; the routes list from the
            // response is handed to ListRoutes.
            var uri = "routes.json";
            string str = MyGlobals.mainUrl + uri;

            // Fetch metadata from API
            HttpClient Client = new HttpClient();
            var resp = await Client.GetStringAsync(str);
            // create structured data of al META data from API
            
            var list = JsonConvert.DeserializeObject<RootExhibitions>(resp); // Deserialize the Json data from API into custom Root>Exhibition<Exhibitions
            List<Exhibition> li = list.routes;
            ListRoutes(li);
        }

        public void ListRoutes(List<Exhibition> li) {

        }

        void RouteBtnClicked(object sender, EventArgs e) {
            Button b = (Button)sender;
            // Int32.Parse throws a FormatException if the button's ClassId is not numeric.
            int id = Int32.Parse(b.ClassId);
        }

        void getOldies() {

        }

        void download_Clicked(object sender, EventArgs e) {

        }

        void open_Clicked(object sender, EventArgs e) {

        }

        void karta_Clicked(object sender, EventArgs e) {
            // Passes the whole unsorted tours list; before the download has finished it is null,
            // and the button does nothing.
            if (tours != null) {
                // The modal push is not awaited, so the handler returns before the map view is
                // shown.
                Navigation.PushModalAsync(new RoutesOnMapView(tours));
            }
        }

        public void updateLabel(string v) {

        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // This runs each time the page appears, including on return from the modal detail and
            // map pages, so portrait is locked again and stOldies is emptied each time.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);

            // Rensa oldies
            stOldies.Children.Clear();
        }
    }
}
