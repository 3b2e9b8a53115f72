// Stand-in for the CarouselView.FormsPlugin library (not served here): a paged view showing one item of its source at a time.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>
    /// Only Horizontal is offered in this stub, while the library's CarouselViewOrientation also
    /// has Vertical.
    /// </summary>
    public enum CarouselViewOrientation
    {
        Horizontal
    }

    /// <summary>
    /// Only Circle is offered in this stub, while the library's IndicatorsShape also has Square.
    /// </summary>
    public enum IndicatorsShape
    {
        Circle
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).Rebuild());

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).OnPositionChanged((int)newValue));

        public static readonly BindableProperty PositionSelectedCommandProperty = BindableProperty.Create(
            nameof(PositionSelectedCommand), typeof(ICommand), typeof(CarouselViewControl), null);

        /// <summary>
        /// Orientation, InterPageSpacing, IndicatorsShape, ShowIndicators and
        /// CurrentPageIndicatorTintColor are stored, but nothing in this stub reads them. Unlike
        /// the library, setting them draws no page indicators and adds no spacing between pages.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
            nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);

        public static readonly BindableProperty InterPageSpacingProperty = BindableProperty.Create(
            nameof(InterPageSpacing), typeof(int), typeof(CarouselViewControl), 0);

        public static readonly BindableProperty IndicatorsShapeProperty = BindableProperty.Create(
            nameof(IndicatorsShape), typeof(IndicatorsShape), typeof(CarouselViewControl), IndicatorsShape.Circle);

        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(
            nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = BindableProperty.Create(
            nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);

        // Views already built, one per item, so paging back shows the same view again.
        private readonly Dictionary<object, View> views = new Dictionary<object, View>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// In this stub, Position changes only when it is set or when Rebuild clamps it into range.
        /// Unlike the library, there is no swiping from page to page.
        /// </summary>
        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public ICommand PositionSelectedCommand
        {
            get { return (ICommand)GetValue(PositionSelectedCommandProperty); }
            set { SetValue(PositionSelectedCommandProperty, value); }
        }

        public CarouselViewOrientation Orientation
        {
            get { return (CarouselViewOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public int InterPageSpacing
        {
            get { return (int)GetValue(InterPageSpacingProperty); }
            set { SetValue(InterPageSpacingProperty, value); }
        }

        public IndicatorsShape IndicatorsShape
        {
            get { return (IndicatorsShape)GetValue(IndicatorsShapeProperty); }
            set { SetValue(IndicatorsShapeProperty, value); }
        }

        public bool ShowIndicators
        {
            get { return (bool)GetValue(ShowIndicatorsProperty); }
            set { SetValue(ShowIndicatorsProperty, value); }
        }

        public Color CurrentPageIndicatorTintColor
        {
            get { return (Color)GetValue(CurrentPageIndicatorTintColorProperty); }
            set { SetValue(CurrentPageIndicatorTintColorProperty, value); }
        }

        /// <summary>
        /// The page shown: the view for the item at Position, built from ItemTemplate (an item
        /// that is itself a View is shown as is). Null when there is no such item.
        /// </summary>
        public View CurrentView
        {
            get
            {
                var items = Items();
                if (Position < 0 || Position >= items.Count || items[Position] == null)
                {
                    return null;
                }

                var item = items[Position];
                if (!views.TryGetValue(item, out var view))
                {
                    view = CreateView(item);
                    if (view == null)
                    {
                        return null;
                    }

                    views[item] = view;
                }

                return view;
            }
        }

        private List<object> Items()
        {
            return ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
        }

        private View CreateView(object item)
        {
            if (ItemTemplate == null)
            {
                if (item is View itemView)
                {
                    itemView.Parent = this;
                }

                return item as View;
            }

            var content = ItemTemplate.CreateContent();
            if (content is ViewCell cell)
            {
                // The view stays in its cell, so the cell's name scope is still on its parent chain.
                cell.BindingContext = item;
                cell.Parent = this;
                return cell.View;
            }

            var view = content as View;
            if (view != null)
            {
                view.BindingContext = item;
                view.Parent = this;
            }

            return view;
        }

        private void OnPositionChanged(int position)
        {
            var command = PositionSelectedCommand;
            if (command != null && command.CanExecute(position))
            {
                command.Execute(position);
            }

            OnPropertyChanged(nameof(CurrentView));
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }

            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Drops the built views and brings Position back into the items' range (it is left
        /// alone while there are no items).
        /// </summary>
        private void Rebuild()
        {
            foreach (var view in views.Values)
            {
                var top = view.Parent is Cell ? view.Parent : view;
                if (top.Parent == this)
                {
                    top.Parent = null;
                }
            }

            views.Clear();

            var count = Items().Count;
            if (count > 0 && Position >= count)
            {
                Position = count - 1;
            }
            else if (count > 0 && Position < 0)
            {
                Position = 0;
            }

            OnPropertyChanged(nameof(CurrentView));
        }
    }
}
