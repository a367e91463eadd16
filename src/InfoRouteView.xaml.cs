/*
 * Shows one tour's title, guide image, area and description, and starts the tour live on request.
 * The live button fetches the full tour, stores it in shared globals, reports the start to the
 * server, then pushes the map page. The download and unzip callbacks only set a status label, and
 * the close handler pops this page from the modal stack.
 */
using LabelHtml.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Shuttle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoRouteView : ContentPage
    {
        /// <summary>
        /// Kept so the live handler can build its request URLs from the tour's id.
        /// </summary>
        private Tour r { get; set; }
        private bool downloaded;

        public InfoRouteView(Tour rt)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // On iOS, keeps the content clear of the status bar and other screen edges.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            r = rt;
            lblTitle.Text = rt.titles.sv;
            // The Swedish title goes into shared state as well as onto the label.
            MyGlobals.choosenTitle = rt.titles.sv;


            // With tourId "12" and guideImage "a.jpg" this gives mainFileUrl + "12/images/a.jpg",
            // so the base needs its own trailing slash.
            string uri = MyGlobals.mainFileUrl + rt.tourId + "/images/" + rt.guideImage;
            // If setting the source throws, the error is swallowed and no image is shown.
            try
            {
                        img.Source = uri;
            }
            catch (Exception)
            {
            }
            lblPlats.Text = rt.guideArea;
            lblDesc.Text = rt.htmlContent.sv;
            downloaded = false;
        }

        /// <summary>
        /// Fetches the full tour, reports the start, then opens the map; each step waits for the
        /// one before. A failed fetch or report leaves the tour page as it was.
        /// </summary>
        async void btnLiveClicked(object sender, EventArgs e)
        {
            // Disabled while awaiting, so repeated taps cannot start parallel fetches.
            Button bt = (Button)sender;
            bt.IsEnabled = false;
            try
            {
                // Set before the fetch, and the catch never resets it.
                MyGlobals.live = true;
                string url = MyGlobals.serverUrl("https://tours-api.example/tour/") + r.tourId;
                HttpClient client = new HttpClient();
                string myresult = await client.GetStringAsync(url);
                TourResponse response = JsonConvert.DeserializeObject<TourResponse>(myresult);
                MyGlobals.choosenRoute = response;
                // notificera att tur har startat
                string urlRequest = MyGlobals.serverUrl("https://tours-api.example/stats/tour/") + r.tourId;
                HttpClient request = new HttpClient();
                // Posts an empty body; the URL alone carries the tour id.
                await request.PostAsync(urlRequest, null);
                await Navigation.PushModalAsync(new MapPage());
            }
            catch (Exception)
            {
            }
            // Re-enabled only after the map page has been pushed, or the start has failed.
            bt.IsEnabled = true;
        }

        private void btnDownloadClicked(object sender, EventArgs e)
        {
        }

        public void downloadFinished()
        {
        }

        public void unzipped()
        {
            lblDownloading.Text = "Startar";
        }

        public void updateLabel(string v)
        {
            // Shows the progress value v after a fixed Swedish prefix.
            lblDownloading.Text = "Hämtar:" + v;
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the pop finishes.
            Navigation.PopModalAsync();
        }
    }
}
