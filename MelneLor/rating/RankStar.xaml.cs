/*
 * Star-rating control whose RatingValue, limited to 0 through 5, sets the checked state of the
 * StarToggle children in ratingPanel; clicking the star equal to the current value lowers the
 * rating by one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelneLor.rating
{
	/// <summary>
	/// Interaction logic for RankStar.xaml
	/// </summary>
	public partial class RankStar : UserControl
	{
		/// <summary>
		/// Example: the rating is 3 and star "3" is clicked, so it is already unchecked and the
		/// rating becomes 2; clicking star "5" sets 5. A bad sender or tag is only written to the
		/// console.
		/// </summary>
		private void RatingButtonClickEventHandler(object sender, RoutedEventArgs e)
		{
			try
			{
				StarToggle btn = sender as StarToggle;
				if (btn.IsChecked == false && RatingValue == int.Parse(btn.Tag as string))
					RatingValue = int.Parse(btn.Tag as string) - 1;
				else
					RatingValue = int.Parse(btn.Tag as string);
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc);
			}
		}

		public static readonly DependencyProperty RatingValueProperty =
			DependencyProperty.Register("RatingValue", typeof(int), typeof(RankStar),
				  new PropertyMetadata(0, new PropertyChangedCallback(RatingValueChanged)));

		public int RatingValue
		{
			get { return (int)GetValue(RatingValueProperty); }

			set
			{
				// Only the CLR setter clamps, so a binding or a direct SetValue call can still
				// store a value outside 0 to 5.
				if (value < 0)
					SetValue(RatingValueProperty, 0);
				else if (value > 5)
					SetValue(RatingValueProperty, 5);
				else SetValue(RatingValueProperty, value);
			}
		}

		/// <summary>
		/// For value 3 with five stars, children 0 to 2 are checked and 3 to 4 are unchecked; every
		/// child must be a StarToggle.
		/// </summary>
		private static void RatingValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			RankStar rt = sender as RankStar;
			int value = (int)e.NewValue;

			UIElementCollection childCollection = rt.ratingPanel.Children;

			for (int i = 0; i < value; i++)
				(childCollection[i] as StarToggle).IsChecked = true;
			for (int i = value; i < childCollection.Count; i++)
				(childCollection[i] as StarToggle).IsChecked = false;
		}

		public RankStar()
		{
			InitializeComponent();
		}
	}
}
