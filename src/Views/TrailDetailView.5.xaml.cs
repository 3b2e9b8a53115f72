using System;
using System.Linq;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Repository;
using NordaVio.Mobile.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NordaVio.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailDetailView : ContentPage
    {
        public TrailDetailView()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected async override void OnAppearing()
        {
            System.Collections.Generic.IEnumerable<Models.Entities.NordaVioSegment> segments = await ((TrailDetailViewVM)BindingContext).GetSegments();
            Models.Entities.NordaVioTrail trail = await new EntityRepository<Models.Entities.NordaVioTrail>().FindById(((TrailDetailViewVM)BindingContext).Trail.Id);
            DateTime first = segments.First().NordaVioSegmentCoordinates.OrderBy(x => x.Time).First().Time;
            DateTime last = segments.First().NordaVioSegmentCoordinates.OrderByDescending(x => x.Time).First().Time;
            await CalculateLengthAndDuration(trail, first, last);
            await CalculateElevation();
            await ZoomMap();
        }

        private static DataTemplate CreateTrailItemTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
                row.Children.Add(CreateBoundLabel("Name"));
                row.Children.Add(CreateTextLabel(" ("));
                row.Children.Add(CreateBoundLabel("ImperialLength"));
                row.Children.Add(CreateTextLabel(")"));

                StackLayout container = new StackLayout();
                container.Children.Add(row);
                return container;
            });
        }

        private static Label CreateTextLabel(string text)
        {
            Label label = CreateAccentLabel();
            label.Text = text;
            return label;
        }

        private static Label CreateBoundLabel(string path)
        {
            Label label = CreateAccentLabel();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static Label CreateAccentLabel()
        {
            return new Label
            {
                TextColor = Color.Accent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
        }
    }
}
