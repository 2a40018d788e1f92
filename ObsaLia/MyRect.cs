/*
 * Holds a rectangle as four double edges rather than origin and size. The constructor copies its
 * arguments as left, top, right, bottom and does not check that right is at least left or bottom
 * at least top.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

using System.Windows.Ink;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Windows.Interop;
using System.Runtime.Serialization.Json;


namespace ObsaLia
{
    public class MyRect
    {
        public double dblLeft;
        public double dblTop;
        public double dblRight;
        public double dblBottom;

        public MyRect(double dblLeft,double dblTop,double dblRight,double dblBottom)
        {
            this.dblLeft = dblLeft;
            this.dblTop = dblTop;
            this.dblRight = dblRight;
            this.dblBottom = dblBottom;
        }
    }
}
