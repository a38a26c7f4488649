/*
 * Keeps a XAML control template for a flat Button: a transparent border around the content, whose
 * background and border brush change while the mouse is over it and while it is pressed. The
 * template is parsed on the first call to getButtonResource and reused by that instance
 * afterwards.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Belnolia.UI.Bloodsuger
{
    /// <summary>
    /// The template of a flat button that shows its content, highlighted on hover and when
    /// pressed.
    /// </summary>
    public class HoverButtonTp
    {
        /// <summary>
        /// The xmlns is required, because XamlReader.Parse cannot resolve Border or Trigger without
        /// it. The IsPressed trigger comes after IsMouseOver, so while both hold its background
        /// wins, since later triggers take precedence. MinWidth and MinHeight keep a button with
        /// empty content 16 px wide and tall.
        /// </summary>
        private const string sc_template =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
            "<Border Name='bd' Background='Transparent' BorderBrush='Transparent' BorderThickness='1' MinWidth='16' MinHeight='16'>" +
            "<ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/></Border>" +
            "<ControlTemplate.Triggers>" +
            "<Trigger Property='IsMouseOver' Value='True'>" +
            "<Setter TargetName='bd' Property='Background' Value='#FFE5F3FF'/>" +
            "<Setter TargetName='bd' Property='BorderBrush' Value='#FF70C0E7'/></Trigger>" +
            "<Trigger Property='IsPressed' Value='True'>" +
            "<Setter TargetName='bd' Property='Background' Value='#FFCCE8FF'/></Trigger>" +
            "</ControlTemplate.Triggers></ControlTemplate>";

        private ControlTemplate m_template = null;

        public ControlTemplate getButtonResource()
        {
            // The template is parsed at most once per instance; separate HoverButtonTp objects
            // each parse their own copy.
            if (m_template == null)
            {
                m_template = (ControlTemplate)XamlReader.Parse(sc_template);
            }
            return m_template;
        }
    }
}
