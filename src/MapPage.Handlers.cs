/*
 * Handles user actions and helper math for the map page of a guided tour. Route and other points
 * are built into a tappable list, and the numeric keypad looks up points by number. Both open a
 * PoiPage modally with a reference back to this page. When a point page returns, the comingBack
 * methods advance or jump the route counter and call newTarget, or end the route. The menu
 * handlers switch between the map and the list through the shared listOpen and naviOpen flags.
 * getDistance and get_bearing turn two coordinates into metres and a compass bearing.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Plugin.Geolocator;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.DeviceOrientation;
using Xamarin.Essentials;
using Plugin.Compass;

namespace Shuttle
{
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Haversine distance on a 6371 km sphere, returned in whole metres. Example: points 0.001°
        /// of latitude apart give c ≈ 1.745e-5, so 6371 × c × 1000 ≈ 111.2, rounded to 111.
        /// </summary>
        private int getDistance(double lat1, double lon1, double lat2, double lon2)
        {
            int earthRadius = 6371;
            double dLat = (lat2 - lat1) * Math.PI / 180d;
            double dLon = (lon2 - lon1) * Math.PI / 180d;
            double a = Math.Sin(dLat / 2d) * Math.Sin(dLat / 2d) + Math.Cos(lat1 * Math.PI / 180d) * Math.Cos(lat2 * Math.PI / 180d) * Math.Sin(dLon / 2d) * Math.Sin(dLon / 2d);
            double c = 2d * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1d - a));
            return Convert.ToInt32(Math.Round(earthRadius * c * 1000d));
        }

        /// <summary>
        /// Hides the map buttons and the navigation panel but leaves naviOpen alone, so
        /// Karta_Clicked can bring the panel back.
        /// </summary>
        private void showList()
        {
            stLista.IsVisible = true;
            listOpen = true;
            btn_navi.IsVisible = false;
            btn_mapType.IsVisible = false;
            naviPage.IsVisible = false;
        }

        /// <summary>
        /// Appends to stListaCont and never clears it, so each call adds another full set of
        /// headers and rows.
        /// </summary>
        private void setLista()
        {
            Label routeHeader = new Label { Text = "Rundans punkter", TextColor = Color.FromHex("#333333"), FontSize = 20d };
            routeHeader.Margin = new Thickness(15d, 40d, 15d, 0d);
            stListaCont.Children.Add(routeHeader);

            TapGestureRecognizer routeTap = new TapGestureRecognizer();
            routeTap.Tapped += (sender, e) =>
            {
                Frame frame = (Frame)sender;
                // ClassId holds the row's index in routePoints, which this handler parses back to
                // find the point.
                openFromList(int.Parse(frame.ClassId), "route");
            };

            for (int index = 0; index < routePoints.Count; index++)
            {
                // Points with placeTypeId 4 get no row. The loop index still counts them, so every
                // ClassId stays a true index into routePoints.
                if (routePoints[index].placeTypeId != 4)
                {
                    Frame frame = new Frame();
                    // The index is stored as text because ClassId is a string. The tap handlers
                    // parse it back with int.Parse.
                    frame.ClassId = index.ToString();
                    frame.HasShadow = false;
                    frame.Margin = new Thickness(15d, 7d, 15d, 0d);
                    frame.Padding = new Thickness(10d, 12d, 10d, 12d);
                    frame.BackgroundColor = Color.FromHex("#EEEEEE");
                    Label title = new Label { Text = routePoints[index].title.sv, TextColor = Color.FromHex("#333333"), FontSize = 20d };
                    frame.Content = title;
                    frame.GestureRecognizers.Add(routeTap);
                    stListaCont.Children.Add(frame);
                }
            }

            Label freeHeader = new Label { Text = "Övriga punkter", TextColor = Color.FromHex("#333333"), FontSize = 20d };
            freeHeader.Margin = new Thickness(15d, 15d, 15d, 0d);
            stListaCont.Children.Add(freeHeader);

            TapGestureRecognizer freeTap = new TapGestureRecognizer();
            freeTap.Tapped += (sender, e) =>
            {
                Frame frame = (Frame)sender;
                openFromList(int.Parse(frame.ClassId), "free");
            };

            for (int index = 0; index < freePoints.Count; index++)
            {
                Frame frame = new Frame();
                frame.ClassId = index.ToString();
                frame.HasShadow = false;
                frame.Margin = new Thickness(15d, 7d, 15d, 0d);
                frame.Padding = new Thickness(10d, 12d, 10d, 12d);
                frame.BackgroundColor = Color.FromHex("#EEEEEE");
                Label title = new Label { Text = freePoints[index].title.sv, TextColor = Color.FromHex("#333333"), FontSize = 20d };
                frame.Content = title;
                frame.GestureRecognizers.Add(freeTap);
                stListaCont.Children.Add(frame);
            }
        }

        /// <summary>
        /// Any type other than "route" or "free" does nothing. Only route points pass their
        /// ordernumber as the last PoiPage argument; free points pass -1.
        /// </summary>
        private void openFromList(int i, string type)
        {
            if (type == "route")
            {
                Place place = routePoints[i];
                Navigation.PushModalAsync(new PoiPage(place.title.sv, place.chosenImageId, place.htmlContent.sv, place.soundsArray, place.imagesArray, place.moviesArray, this, -1, place.ordernumber));
                return;
            }
            if (type == "free")
            {
                Place place = freePoints[i];
                Navigation.PushModalAsync(new PoiPage(place.title.sv, place.chosenImageId, place.htmlContent.sv, place.soundsArray, place.imagesArray, place.moviesArray, this, -1, -1));
            }
        }

        private void NpNum_Clicked(object sender, EventArgs e)
        {
            // "_" is the placeholder for an empty entry. The first digit replaces it and shows the
            // play button.
            if (lblNums.Text == "_")
            {
                lblNums.Text = ((Button)sender).Text;
                playBtn.IsVisible = true;
                return;
            }
            lblNums.Text = lblNums.Text + ((Button)sender).Text;
        }

        private void NpErease_Clicked(object sender, EventArgs e)
        {
            if (lblNums.Text != "_")
            {
                // Removes the last digit. When nothing is left, the placeholder comes back and the
                // play button is hidden, matching the state NpNum_Clicked starts from.
                lblNums.Text = lblNums.Text.Substring(0, lblNums.Text.Length - 1);
                if (lblNums.Text == "")
                {
                    lblNums.Text = "_";
                    playBtn.IsVisible = false;
                }
            }
        }

        private void NpPlay_Clicked(object sender, EventArgs e)
        {
            int found = -1;
            // A number too long for an int reads as 0, which no keypad point has.
            int.TryParse(lblNums.Text, out int number);
            // The scan does not stop at a match, so if two points share a numpadId, the last one
            // wins.
            for (int index = 0; index < numpadPoints.Count; index++)
            {
                if (numpadPoints[index].numpadId == number)
                {
                    found = index;
                }
            }
            if (found > -1)
            {
                Navigation.PushModalAsync(new PoiPage(numpadPoints[found].title.sv, numpadPoints[found].chosenImageId, numpadPoints[found].htmlContent.sv, numpadPoints[found].soundsArray, numpadPoints[found].imagesArray, numpadPoints[found].moviesArray, this, -1, -1));
                lblNums.Text = "_";
                playBtn.IsVisible = false;
                return;
            }
            // On a miss the keypad is reset just as it is on a hit, and then the alert is shown.
            lblNums.Text = "_";
            playBtn.IsVisible = false;
            string message = "Nummret finns tyvärr inte i denna utställningen";
            DisplayAlert("Alert", message, "OK");
        }

        public void comingBackFromPoi(int id)
        {
            // A value of -1 means the route point was finished, so the tour moves on. Other values
            // are free points and are handled only in Gps mode.
            if (id == -1)
            {
                // The route ends once counter reaches the last index. Example: with 5 route
                // points, counter 4 clears the polylines and calls routeFinished, while counter 3
                // becomes 4 and newTarget is called.
                if (counter >= routePoints.Count - 1)
                {
                    MyMap.Polylines.Clear();
                    routeFinished();
                    return;
                }
                isSearching = true;
                counter++;
                newTarget();
                return;
            }
            if (globalMode == "Gps")
            {
                freeTheFree(id);
            }
        }

        public void comingBackFromPoiNewOrder(int id, int nOrder)
        {
            if (id == -1)
            {
                isSearching = true;
                // Jumps the route to nOrder. Pins before that index are then redrawn in the grey
                // style.
                counter = nOrder;
                routePointCounter = nOrder;
                poiFinderNum = 1;
                // This loop assumes poiPins lines up with routePoints and that nOrder is no
                // greater than routePoints.Count.
                for (int index = 0; index < counter; index++)
                {
                    // Via points (type 4) get the plain via icon. Other points get numbered icons
                    // counted only among themselves. Example: types [1, 4, 2] with nOrder 3 give
                    // b1, via, then b2.
                    if (routePoints[index].placeTypeId == 4)
                    {
                        poiPins[index].Icon = BitmapDescriptorFactory.FromBundle("via_ljusgra.png");
                    }
                    else
                    {
                        poiPins[index].Icon = BitmapDescriptorFactory.FromBundle("b" + poiFinderNum.ToString() + "_ljusgra.png");
                        poiFinderNum++;
                    }
                }
                newTarget();
                return;
            }
            if (globalMode == "Gps")
            {
                freeTheFree(id);
            }
        }

        public void freeRoutepointSearch()
        {
            isSearching = true;
        }

        private void backBtnTapped(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        private void Karta_Clicked(object sender, EventArgs e)
        {
            // The map controls are restored only when the list is open. The navigation panel
            // reappears only if it was open before the list was shown.
            if (listOpen)
            {
                stLista.IsVisible = false;
                listOpen = false;
                mMeny.Source = "m_menu1.png";
                btn_navi.IsVisible = true;
                btn_mapType.IsVisible = true;
                if (naviOpen)
                {
                    naviPage.IsVisible = true;
                }
            }
        }

        private void List_Clicked(object sender, EventArgs e)
        {
            if (!listOpen)
            {
                mMeny.Source = "m_menu2.png";
                showList();
            }
        }

        private void menu_Clicked(object sender, EventArgs e)
        {
            SecondMenu.IsVisible = true;
        }

        private void gps_Clicked(object sender, EventArgs e)
        {
            setMode("Gps");
        }

        private void numpad_Clicked(object sender, EventArgs e)
        {
            setMode("Numpad");
        }

        private void qr_Clicked(object sender, EventArgs e)
        {
            setMode("Qr");
        }

        private double get_bearing(double lat1, double long1, double lat2, double long2)
        {
            // The longitudes are scaled by 1e6, subtracted and scaled back before being multiplied
            // by d2r.
            double dLon = (long2 * 1e+06 - long1 * 1e+06) / 1e+06 * d2r;
            double bearing = r2d * Math.Atan2(Math.Sin(dLon) * Math.Cos(d2r * lat2), Math.Cos(d2r * lat1) * Math.Sin(d2r * lat2) - Math.Sin(d2r * lat1) * Math.Cos(d2r * lat2) * Math.Cos(dLon));
            // Atan2 gives a value in (-180, 180], so negative results are shifted into 0–360.
            // Example: -90 becomes 270.
            if (!(bearing >= 0d))
            {
                bearing = 360d + bearing;
            }
            return bearing;
        }

        public Color ConvertMyColor(string hex)
        {
            // After "#" is removed, the string must hold eight hex digits in the order RRGGBBAA.
            // Anything shorter makes Substring throw.
            hex = hex.Replace("#", string.Empty);
            byte r = (byte)Convert.ToUInt32(hex.Substring(0, 2), 16);
            byte g = (byte)Convert.ToUInt32(hex.Substring(2, 2), 16);
            byte b = (byte)Convert.ToUInt32(hex.Substring(4, 2), 16);
            // Alpha is read from the last pair. Example: "#FF000080" gives red with alpha 0x80,
            // which is 128.
            byte a = (byte)Convert.ToUInt32(hex.Substring(6, 2), 16);
            return Color.FromRgba(r, g, b, a);
        }
    }
}
