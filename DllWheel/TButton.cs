using Utils;

namespace DllWheel
{
    public class TButton : TSensorButton
    {
        public override TSensorDes CreateSensor()
        {
            // Type 4 marks this description as a wheel sensor.
            return new WheelDes(4); //wheel
        }

        /// <summary>
        /// Caption falls back to "Wheel" when none is given.
        /// </summary>
        public TButton(string txt = "Wheel") : base(txt)
        {
        }
    }
}
