/*
 * Builds the whole map page in code and wires its click handlers. A single-cell root grid stacks
 * the map with its "next" line, a scrolling list, an arrow overlay, map buttons, a keypad, the
 * header menu and the mode menu, each later child drawn above earlier ones.
 */
using Octane.Xamarin.Forms.VideoPlayer;
using Plugin.Compass;
using Plugin.SimpleAudioPlayer;
using Plugin.XamJam.Screen;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Color = Xamarin.Forms.Color;

namespace Shuttle
{
    public partial class MapPage : ContentPage
    {
        private Xamarin.Forms.GoogleMaps.Map MyMap;
        private Label lbl;
        private StackLayout stListaCont;
        private ScrollView stLista;
        private Grid naviPage;
        private Image pilen;
        private Label lblPilen;
        private Button btn_mapType;
        private Button btn_navi;
        private Grid numpadPage;
        private Label lblNums;
        private Button playBtn;
        private Label lblTitl;
        private Image mMeny;
        private Button btnKarta;
        private Grid grBtn;
        private Button btnMenu;
        private Button btnLista;
        private Grid SecondMenu;
        private Button btnNumPad;
        private Button btnGps;
        private Button btnQr;

        /// <summary>
        /// Keypad digit d lands at column (d-1)%3, row 1+(d-1)/3, so 5 goes to column 1, row 2. Row
        /// 4 holds erase, zero and the play button, which starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            var greyText = Color.FromHex("#707070");

            // Shared button styles
            var plainButton = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#fff") },
                    new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#666") },
                    new Setter { Property = Button.BorderRadiusProperty, Value = 0 },
                    new Setter { Property = Button.FontSizeProperty, Value = 40d }
                }
            };
            var greenButton = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#fff") },
                    new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#428ae2") },
                    new Setter { Property = Button.BorderRadiusProperty, Value = 0 },
                    new Setter { Property = Button.FontSizeProperty, Value = 60d }
                }
            };
            var blueButton = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#428ae2") },
                    new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#666") },
                    new Setter { Property = Button.BorderRadiusProperty, Value = 0 },
                    new Setter { Property = Button.FontSizeProperty, Value = 40d },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };

            Resources = new ResourceDictionary
            {
                { "plainButton", plainButton },
                { "greenButton", greenButton },
                { "blueButton", blueButton }
            };
            BackgroundColor = Color.White;

            var root = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // Map with the "next" line below it
            var mapGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(30) }
                }
            };
            MyMap = new Xamarin.Forms.GoogleMaps.Map
            {
                IsShowingUser = true,
                MapType = Xamarin.Forms.GoogleMaps.MapType.Satellite,
                Margin = new Thickness(0)
            };
            mapGrid.Children.Add(MyMap, 0, 0);

            var nextRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            nextRow.Children.Add(new Label
            {
                Text = "Nästa:",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, -2, 0, -2),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            });
            lbl = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -2, 0, -2),
                FontSize = 16
            };
            nextRow.Children.Add(lbl);
            mapGrid.Children.Add(nextRow, 0, 1);
            root.Children.Add(mapGrid);

            // List view
            stListaCont = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Margin = new Thickness(0)
            };
            stLista = new ScrollView
            {
                Margin = new Thickness(0, 90, 0, 0),
                BackgroundColor = Color.White,
                Content = stListaCont
            };
            root.Children.Add(stLista);

            // Navigation arrow overlay
            naviPage = new Grid
            {
                BackgroundColor = new Color(1, 1, 1, 0.8),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 100, 0, 30)
            };
            pilen = new Image
            {
                Source = "pil5.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 110
            };
            naviPage.Children.Add(pilen);
            lblPilen = new Label
            {
                Text = "Starting",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            naviPage.Children.Add(lblPilen);
            root.Children.Add(naviPage);

            btn_mapType = new Button
            {
                Image = "btn_street.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 76,
                HeightRequest = 76,
                Margin = new Thickness(0, 0, 0, 60),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            btn_mapType.Clicked += MapType_Clicked;
            root.Children.Add(btn_mapType);

            btn_navi = new Button
            {
                Image = "pilNav.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 76,
                HeightRequest = 76,
                Margin = new Thickness(0, 0, 0, 100),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            btn_navi.Clicked += Navi_Clicked;
            root.Children.Add(btn_navi);

            // Numeric keypad
            numpadPage = new Grid
            {
                BackgroundColor = Color.FromHex("#eee"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 100, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(120) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var numsRow = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            lblNums = new Label
            {
                Text = "_",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 60
            };
            numsRow.Children.Add(lblNums);
            numpadPage.Children.Add(numsRow, 0, 0);
            Grid.SetColumnSpan(numsRow, 3);

            for (int digit = 1; digit <= 9; digit++)
            {
                var numButton = new Button { Text = digit.ToString(), Style = plainButton };
                numButton.Clicked += NpNum_Clicked;
                numpadPage.Children.Add(numButton, (digit - 1) % 3, 1 + (digit - 1) / 3);
            }

            var eraseButton = new Button { Text = "⌫", Style = plainButton };
            eraseButton.Clicked += NpErease_Clicked;
            numpadPage.Children.Add(eraseButton, 0, 4);

            var zeroButton = new Button { Text = "0", Style = plainButton };
            zeroButton.Clicked += NpNum_Clicked;
            numpadPage.Children.Add(zeroButton, 1, 4);

            playBtn = new Button { Text = "▶", Style = greenButton, IsVisible = false };
            playBtn.Clicked += NpPlay_Clicked;
            numpadPage.Children.Add(playBtn, 2, 4);
            root.Children.Add(numpadPage);

            // Header with title and top menu
            var header = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(78) }
                }
            };
            var titleBar = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(60) }
                }
            };
            var backButton = new Button
            {
                Image = "arrow.png",
                FontSize = 30,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, -4, 0, 0),
                WidthRequest = 40,
                BackgroundColor = Color.White
            };
            backButton.Clicked += backBtnTapped;
            titleBar.Children.Add(backButton, 0, 0);

            lblTitl = new Label
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                TextColor = greyText,
                FontAttributes = FontAttributes.Bold,
                Text = "Titel"
            };
            titleBar.Children.Add(lblTitl, 1, 0);
            header.Children.Add(titleBar, 0, 0);

            var menuArea = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            mMeny = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "m_menu1.png",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            };
            menuArea.Children.Add(mMeny);

            var menuButtons = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            btnKarta = new Button
            {
                Text = "Karta",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 30,
                FontSize = 20,
                TextColor = greyText,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(18, 18, 0, 0),
                BackgroundColor = Color.Transparent
            };
            btnKarta.Clicked += Karta_Clicked;
            menuButtons.Children.Add(btnKarta, 0, 0);

            grBtn = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 18, 0, -20)
            };
            btnMenu = new Button
            {
                Text = "",
                Image = "GPSbla.png",
                BackgroundColor = Color.Transparent
            };
            btnMenu.Clicked += menu_Clicked;
            grBtn.Children.Add(btnMenu);
            menuButtons.Children.Add(grBtn, 1, 0);

            btnLista = new Button
            {
                Text = "Lista",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                FontSize = 20,
                TextColor = greyText,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 18, 18, 0),
                HeightRequest = 30,
                BackgroundColor = Color.Transparent
            };
            btnLista.Clicked += List_Clicked;
            menuButtons.Children.Add(btnLista, 2, 0);

            menuArea.Children.Add(menuButtons);
            header.Children.Add(menuArea, 0, 1);
            root.Children.Add(header);

            // Mode selection menu
            SecondMenu = new Grid
            {
                ColumnSpacing = 0,
                HeightRequest = 100,
                Margin = new Thickness(0, 110, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            btnNumPad = new Button
            {
                Text = "",
                Image = "numpadKnappVit.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 80,
                BackgroundColor = Color.Transparent
            };
            btnNumPad.Clicked += numpad_Clicked;
            SecondMenu.Children.Add(btnNumPad, 1, 0);

            btnGps = new Button
            {
                Text = "",
                Image = "GPSknappVit.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 80,
                BackgroundColor = Color.Transparent
            };
            btnGps.Clicked += gps_Clicked;
            SecondMenu.Children.Add(btnGps, 2, 0);

            btnQr = new Button
            {
                Text = "",
                Image = "QRKnappVit.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 80,
                BackgroundColor = Color.Transparent
            };
            btnQr.Clicked += qr_Clicked;
            SecondMenu.Children.Add(btnQr, 3, 0);
            root.Children.Add(SecondMenu);

            Content = root;
        }
    }
}
