/*
 * Shows a list of Tour items as pins on a map and lets the user preview and open each one. The
 * constructor parses each tour's coordinates and adds a pin whose Tag holds that tour's index in
 * the list. A pin click uses the Tag to find the tour again, shows a shortened HTML preview and
 * remembers the pin. SeMer_Clicked then opens InfoRouteView for that remembered tour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Shuttle
{
    public partial class RoutesOnMapView : ContentPage
    {
        Pin clickedPin;
        /// <summary>
        /// Pin Tags are indexes into this list, so it must keep the order the pins were added in.
        /// </summary>
        List<Tour> le;

        public RoutesOnMapView(List<Tour> li)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetHasNavigationBar(this, false);
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            le = li;

            MyMap.MyLocationEnabled = true;
            MyMap.UiSettings.MyLocationButtonEnabled = true;

            //hela sverige
            Position pos = new Position(63.50, 14.0f);
            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(300)).WithZoom(1));

            for (int i = 0; i < li.Count; i++)
            {
                // Coordinates are strings parsed with the invariant culture, so they need a dot as
                // decimal separator; a malformed value throws FormatException out of the
                // constructor.
                double lat = double.Parse(li[i].latitude, CultureInfo.InvariantCulture);
                double lon = double.Parse(li[i].longitude, CultureInfo.InvariantCulture);
                addPin(li[i], new Position(lat, lon), i);
            }

            MyMap.PinClicked += MyMap_PinClicked;
        }

        void addPin(Tour er, Position pn, int i)
        {

            // Tag keeps the list index so the click handlers can find the tour again.
            Pin pin = new Pin
            {
                Type = PinType.Place,
                Label = er.titles.sv,
                Position = pn,
                Tag = i
            };

            if (MyMap != null)
            {
                MyMap.Pins.Add(pin);
            }
        }

        void MyMap_PinClicked(object sender, PinClickedEventArgs e)
        {
            string isi = le[int.Parse((e.Pin.Tag + ""))].htmlContent.sv;
            int max_chars = 110;
            // The text is shown as HTML, so a cut that would split a tag or entity moves back to
            // its start.
            if (isi.Length > max_chars)
            {
                int open = Math.Max(isi.LastIndexOf('<', max_chars - 1), isi.LastIndexOf('&', max_chars - 1));
                // If the last '<' before index 110 is at 105 and the last '>' at 100, the tag is
                // still open, so only 105 characters are kept.
                if (open > Math.Max(isi.LastIndexOf('>', max_chars - 1), isi.LastIndexOf(';', max_chars - 1)))
                {
                    max_chars = open;
                }
                isi = isi.Substring(0, max_chars);
                isi += " ....";
            }

            lblTitle.Text = e.Pin.Label;
            lblInfo.TextType = TextType.Html;
            lblInfo.Text = isi;
            sl_more_info.IsVisible = true;

            clickedPin = e.Pin;
        }

        void SeMer_Clicked(object sender, EventArgs e)
        {
            // clickedPin is null until a pin has been clicked, so this depends on an earlier
            // MyMap_PinClicked.
            Navigation.PushModalAsync(new InfoRouteView(le[int.Parse(clickedPin.Tag + "")]));
        }

        void ClosePopUp_Clicked(object sender, EventArgs e)
        {
            // clickedPin stays set after the pop-up closes.
            sl_more_info.IsVisible = false;
        }

        void Back_Clicked2(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    
    
    }
}
