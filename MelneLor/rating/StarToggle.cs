/*
 * Toggle button with an extra boolean dependency property, IsFakeMouseOver, that code can set and
 * templates can bind to; its setter writes only when the value actually changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelneLor.rating
{
	class StarToggle : System.Windows.Controls.Primitives.ToggleButton
	{
		public static DependencyProperty IsFakeMouseOverProperty = DependencyProperty.Register("IsFakeMouseOver", typeof(bool), typeof(StarToggle));
		public bool IsFakeMouseOver
		{
			get { return (bool)GetValue(IsFakeMouseOverProperty); }
			set
			{
				if (value != (bool)GetValue(IsFakeMouseOverProperty))
					SetValue(IsFakeMouseOverProperty, value);
			}
		}

		public StarToggle() { }
	}
}
