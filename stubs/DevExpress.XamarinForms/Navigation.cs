// Stand-in for DevExpress.XamarinForms.Navigation (not served by the NuGet mirror): a tab view made of Forms views, a header strip whose taps select a tab and a content area showing the selected tab's content.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/navigation", "DevExpress.XamarinForms.Navigation")]

namespace DevExpress.XamarinForms.Navigation
{
    public static class Initializer
    {
        /// <summary>
        /// Nothing to register: the tab view is made of plain Forms views.
        /// </summary>
        public static void Init()
        {
        }
    }

    /// <summary>
    /// Named by an alias only; the stand-in raises no event with it.
    /// </summary>
    public class ItemHeaderTappedEventArgs : EventArgs
    {
    }

    public enum HeaderPanelPosition
    {
        Top,
        Bottom
    }

    public enum HeaderContentAlignment
    {
        Start,
        Center,
        End
    }

    public class TabViewItem : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty = Create<string>(nameof(HeaderText), null);
        public static readonly BindableProperty HeaderFontSizeProperty = Create(nameof(HeaderFontSize), -1d);
        public static readonly BindableProperty HeaderMinWidthProperty = Create(nameof(HeaderMinWidth), -1d);
        public static readonly BindableProperty HeaderTextColorProperty = Create(nameof(HeaderTextColor), Color.Default);
        public static readonly BindableProperty SelectedHeaderTextColorProperty = Create(nameof(SelectedHeaderTextColor), Color.Default);
        public static readonly BindableProperty HeaderContentProperty = Create<View>(nameof(HeaderContent), null);
        public static readonly BindableProperty ContentProperty = Create<View>(nameof(Content), null);

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        /// <summary>Negative: the label's default size.</summary>
        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        public double HeaderMinWidth
        {
            get => (double)GetValue(HeaderMinWidthProperty);
            set => SetValue(HeaderMinWidthProperty, value);
        }

        /// <summary>Default: the tab view's ItemHeaderTextColor.</summary>
        public Color HeaderTextColor
        {
            get => (Color)GetValue(HeaderTextColorProperty);
            set => SetValue(HeaderTextColorProperty, value);
        }

        /// <summary>Default: the tab view's SelectedItemHeaderTextColor.</summary>
        public Color SelectedHeaderTextColor
        {
            get => (Color)GetValue(SelectedHeaderTextColorProperty);
            set => SetValue(SelectedHeaderTextColorProperty, value);
        }

        /// <summary>Shown as the header instead of a label with HeaderText.</summary>
        public View HeaderContent
        {
            get => (View)GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(TabViewItem), defaultValue);
    }

    /// <summary>
    /// A grid of a header strip (one tappable header a tab) and a content area holding every tab's content, of which
    /// only the selected one is visible. Headers and contents inherit the tab view's binding context.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedItemIndexProperty = BindableProperty.Create(
            nameof(SelectedItemIndex), typeof(int), typeof(TabView), 0, BindingMode.TwoWay,
            propertyChanged: (view, oldValue, newValue) => ((TabView)view).ShowSelected());

        public static readonly BindableProperty HeaderPanelPositionProperty = Create(nameof(HeaderPanelPosition), HeaderPanelPosition.Top);
        public static readonly BindableProperty HeaderPanelHeightProperty = Create(nameof(HeaderPanelHeight), -1d);
        public static readonly BindableProperty HeaderPanelBackgroundColorProperty = Create(nameof(HeaderPanelBackgroundColor), Color.Default);
        public static readonly BindableProperty HeaderPanelContentAlignmentProperty = Create(nameof(HeaderPanelContentAlignment), HeaderContentAlignment.Start);
        public static readonly BindableProperty HeaderPanelIndentProperty = Create(nameof(HeaderPanelIndent), 0d);
        public static readonly BindableProperty HeaderPanelItemSpacingProperty = Create(nameof(HeaderPanelItemSpacing), 0d);
        public static readonly BindableProperty ItemHeaderTextColorProperty = Create(nameof(ItemHeaderTextColor), Color.Default);
        public static readonly BindableProperty SelectedItemHeaderTextColorProperty = Create(nameof(SelectedItemHeaderTextColor), Color.Default);

        private readonly Grid _root = new Grid { RowSpacing = 0 };
        private readonly Grid _headerPanel = new Grid();
        private readonly StackLayout _headerStrip = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly Grid _contentArea = new Grid();
        private readonly List<TabViewItem> _watched = new List<TabViewItem>();

        public TabView()
        {
            _headerPanel.Children.Add(_headerStrip);
            _root.Children.Add(_headerPanel);
            _root.Children.Add(_contentArea);
            Content = _root;
            Items.CollectionChanged += (sender, e) => Rebuild();
            Rebuild();
        }

        public ObservableCollection<TabViewItem> Items { get; } = new ObservableCollection<TabViewItem>();

        /// <summary>Binds two-way by default; out of range: no tab is shown.</summary>
        public int SelectedItemIndex
        {
            get => (int)GetValue(SelectedItemIndexProperty);
            set => SetValue(SelectedItemIndexProperty, value);
        }

        public HeaderPanelPosition HeaderPanelPosition
        {
            get => (HeaderPanelPosition)GetValue(HeaderPanelPositionProperty);
            set => SetValue(HeaderPanelPositionProperty, value);
        }

        /// <summary>Negative: as high as the headers.</summary>
        public double HeaderPanelHeight
        {
            get => (double)GetValue(HeaderPanelHeightProperty);
            set => SetValue(HeaderPanelHeightProperty, value);
        }

        public Color HeaderPanelBackgroundColor
        {
            get => (Color)GetValue(HeaderPanelBackgroundColorProperty);
            set => SetValue(HeaderPanelBackgroundColorProperty, value);
        }

        public HeaderContentAlignment HeaderPanelContentAlignment
        {
            get => (HeaderContentAlignment)GetValue(HeaderPanelContentAlignmentProperty);
            set => SetValue(HeaderPanelContentAlignmentProperty, value);
        }

        public double HeaderPanelIndent
        {
            get => (double)GetValue(HeaderPanelIndentProperty);
            set => SetValue(HeaderPanelIndentProperty, value);
        }

        public double HeaderPanelItemSpacing
        {
            get => (double)GetValue(HeaderPanelItemSpacingProperty);
            set => SetValue(HeaderPanelItemSpacingProperty, value);
        }

        public Color ItemHeaderTextColor
        {
            get => (Color)GetValue(ItemHeaderTextColorProperty);
            set => SetValue(ItemHeaderTextColorProperty, value);
        }

        public Color SelectedItemHeaderTextColor
        {
            get => (Color)GetValue(SelectedItemHeaderTextColorProperty);
            set => SetValue(SelectedItemHeaderTextColorProperty, value);
        }

        // Kept only: the stand-in draws no indicator or shadow, caps no header width and switches tabs by taps alone.
        public Color SelectedItemIndicatorColor { get; set; } = Color.Default;
        public bool IsSelectedItemIndicatorVisible { get; set; }
        public bool IsHeaderPanelShadowVisible { get; set; }
        public Color HeaderPanelShadowColor { get; set; } = Color.Default;
        public double ItemHeaderMaxWidth { get; set; } = -1;
        public bool SwipeEnabled { get; set; }

        private void Rebuild()
        {
            foreach (var item in _watched) item.PropertyChanged -= ItemChanged;
            _watched.Clear();
            _watched.AddRange(Items);
            foreach (var item in _watched) item.PropertyChanged += ItemChanged;

            // Free the items' views from the old hosts before they get new ones.
            foreach (ContentView host in _headerStrip.Children) host.Content = null;
            foreach (ContentView host in _contentArea.Children) host.Content = null;
            _headerStrip.Children.Clear();
            _contentArea.Children.Clear();

            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                var index = i;
                var header = new ContentView { Content = item.HeaderContent ?? HeaderLabel(item), MinimumWidthRequest = item.HeaderMinWidth };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedItemIndex = index;
                header.GestureRecognizers.Add(tap);
                _headerStrip.Children.Add(header);
                _contentArea.Children.Add(new ContentView { Content = item.Content });
            }

            var bottom = HeaderPanelPosition == HeaderPanelPosition.Bottom;
            var headerRow = new RowDefinition { Height = HeaderPanelHeight >= 0 ? new GridLength(HeaderPanelHeight) : GridLength.Auto };
            var contentRow = new RowDefinition { Height = GridLength.Star };
            _root.RowDefinitions = bottom
                ? new RowDefinitionCollection { contentRow, headerRow }
                : new RowDefinitionCollection { headerRow, contentRow };
            Grid.SetRow(_headerPanel, bottom ? 1 : 0);
            Grid.SetRow(_contentArea, bottom ? 0 : 1);
            _headerPanel.BackgroundColor = HeaderPanelBackgroundColor;
            _headerStrip.Spacing = HeaderPanelItemSpacing;
            _headerStrip.Padding = new Thickness(HeaderPanelIndent, 0);
            _headerStrip.HorizontalOptions = HeaderPanelContentAlignment == HeaderContentAlignment.Center ? LayoutOptions.Center
                : HeaderPanelContentAlignment == HeaderContentAlignment.End ? LayoutOptions.End
                : LayoutOptions.Start;
            ShowSelected();
        }

        private static Label HeaderLabel(TabViewItem item)
        {
            var label = new Label
            {
                Text = item.HeaderText,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            if (item.HeaderFontSize >= 0) label.FontSize = item.HeaderFontSize;
            return label;
        }

        private void ShowSelected()
        {
            for (var i = 0; i < Items.Count && i < _contentArea.Children.Count; i++)
            {
                var item = Items[i];
                var selected = i == SelectedItemIndex;
                _contentArea.Children[i].IsVisible = selected;
                if (item.HeaderContent == null && ((ContentView)_headerStrip.Children[i]).Content is Label label)
                {
                    var own = selected ? item.SelectedHeaderTextColor : item.HeaderTextColor;
                    label.TextColor = !own.IsDefault ? own : selected ? SelectedItemHeaderTextColor : ItemHeaderTextColor;
                }
            }
        }

        private void ItemChanged(object sender, PropertyChangedEventArgs e) => Rebuild();

        private static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(TabView), defaultValue,
                propertyChanged: (view, oldValue, newValue) => ((TabView)view).Rebuild());
    }
}

namespace DevExpress.XamarinForms.CollectionView
{
    public static class Initializer
    {
        /// <summary>
        /// Nothing to register: the stand-in has no collection view of its own.
        /// </summary>
        public static void Init()
        {
        }
    }
}
