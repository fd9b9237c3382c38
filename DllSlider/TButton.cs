/*
 * Provides the "Slider" button, which creates a four-element SliderDes on request.
 */
using System.Windows.Forms;
using Communication;
using Utils;

namespace DllSlider
{
    public class TButton : TSensorButton
    {
        public override TSensorDes CreateSensor() => new SliderDes(4);
        public TButton(string txt="Slider"):base(txt)
        {
           
        }
    }
}
