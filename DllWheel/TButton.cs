using Utils;

namespace DllWheel
{
    public class TButton : TSensorButton
    {
        public override TSensorDes CreateSensor()
        {
            // A new wheel has four elements.
            return new WheelDes(4);
        }

        /// <summary>
        /// Caption falls back to "Wheel" when none is given.
        /// </summary>
        public TButton(string txt = "Wheel") : base(txt)
        {
        }
    }
}
