/*
 * Builds the track detail page's amenity section in code and drives a touch marker on its
 * elevation chart. The section has a header showing the track's name and length in parentheses, a
 * message tied to the amenity count, and a list whose taps go to a command. Touch events store the
 * finger's X position and pass it to the view model, then repaint the canvas, whose paint handler
 * draws the marker from that stored position. When the binding context becomes a
 * TrackDetailViewModel, the page gives it the map control.
 */
using NordaVio.Mobile.Behaviors;
using NordaVio.Mobile.ViewModels;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrackDetailView : ContentPage
	{
		private View CreateAmenitiesView(object amenitiesGrid)
		{
			var amenitiesLayout = new StackLayout();
			var amenitiesList = new ListView(ListViewCachingStrategy.RecycleElement);

			// A name scope on the layout lets "AmenitiesList" be found by name inside this
			// section. StyleId is set only if nothing set it first.
			var nameScope = new NameScope();
			NameScope.SetNameScope(amenitiesLayout, nameScope);
			((INameScope)nameScope).RegisterName("AmenitiesList", amenitiesList);
			if (amenitiesList.StyleId == null)
			{
				amenitiesList.StyleId = "AmenitiesList";
			}

			var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var nameLabel = CreateAccentLabel();
			nameLabel.SetBinding(Label.TextProperty, "Name");
			headerLayout.Children.Add(nameLabel);

			var openLabel = CreateAccentLabel();
			openLabel.Text = " (";
			headerLayout.Children.Add(openLabel);

			var lengthLabel = CreateAccentLabel();
			lengthLabel.SetBinding(Label.TextProperty, "ImperialLength");
			headerLayout.Children.Add(lengthLabel);

			var closeLabel = CreateAccentLabel();
			closeLabel.Text = ")";
			headerLayout.Children.Add(closeLabel);

			amenitiesLayout.Children.Add(headerLayout);

			var noAmenitiesLabel = new Label
			{
				Text = "Sorry, no amenities for this track section.",
				TextColor = Color.White
			};
			// The converter resource turns the amenity count into this label's visibility.
			noAmenitiesLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("Amenities.Count", converter: (IValueConverter)FindStaticResource("CountToBoolConverter")));
			amenitiesLayout.Children.Add(noAmenitiesLabel);

			amenitiesList.Margin = new Thickness(0, 0, 0, 24);
			amenitiesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Amenities");
			amenitiesList.VerticalOptions = LayoutOptions.FillAndExpand;
			amenitiesList.HasUnevenRows = true;
			amenitiesList.SelectionMode = ListViewSelectionMode.None;
			// OneWay means the list shows a refresh spinner while IsBusy is true but never writes
			// the value back.
			amenitiesList.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));

			var tappedBehavior = new EventToCommandBehavior();
			tappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
			// The binding source is amenitiesGrid, so the command comes from that element's
			// BindingContext and not from this section's own context.
			tappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
				new Binding("BindingContext.AmenityTappedCommand", source: amenitiesGrid));
			tappedBehavior.EventArgsConverter = (IValueConverter)FindStaticResource("ItemTappedEventArgsConverter");
			amenitiesList.Behaviors.Add(tappedBehavior);

			amenitiesList.ItemTemplate = new DataTemplate(LoadAmenityItemTemplate);
			amenitiesLayout.Children.Add(amenitiesList);

			return amenitiesLayout;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext is TrackDetailViewModel viewModel)
			{
				viewModel.MapControl = myMap;
			}
		}

		/// <summary>
		/// Null means no finger is down. The paint handler reads this to decide where, or whether,
		/// to draw.
		/// </summary>
		float? touchX;

		void OnTouchEffectAction(object sender, TouchActionEventArgs args)
		{
			var viewModel = (TrackDetailViewModel)BindingContext;
			// Touch types other than these four change no state but still repaint.
			if (args.Type == TouchActionType.Pressed || args.Type == TouchActionType.Moved)
			{
				touchX = args.Location.X;
				// Passes the raw X coordinate together with the chart's width, so the view model
				// can place the point along the chart.
				viewModel.RefreshElevationPnt(args.Location.X, chartView.Width);
			}
			else if (args.Type == TouchActionType.Released || args.Type == TouchActionType.Cancelled)
			{
				touchX = null;
				viewModel.StopPoint();
			}
			canvasView.InvalidateSurface();
		}

		void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			TrailDetailView.DrawTouchedPosition(args, touchX, canvasView.Width);
		}

		private object LoadAmenityItemTemplate()
		{
			// Passes this page to the cell template as its parent value.
			return new AmenityListTemplate.AmenityCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
		}

		private sealed class SectionsTemplate
		{
			internal TrackDetailView root;

			/// <summary>
			/// AmenitiesGrid is passed as the source for the tap command binding.
			/// </summary>
			internal object LoadDataTemplate() => root.CreateAmenitiesView(AmenitiesGrid);
		}

		private sealed partial class AmenityListTemplate
		{
			internal sealed partial class AmenityCellTemplate
			{
				internal object[] parentValues;
			}
		}

		private static Label CreateAccentLabel()
		{
			return new Label
			{
				TextColor = Color.Accent,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
		}

		private object FindStaticResource(string key)
		{
			// Page resources are checked first. After that the application dictionary's indexer is
			// used, which throws if the key is missing there too.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}
			return Application.Current.Resources[key];
		}
	}
}
