namespace GameInput
{
    /// <summary>
    /// The position of one stick: X and Y run from -100 to 100 and are 0 when it is centred.
    /// </summary>
    [KPL.Extensibility.Extension]
    public class JoystickValue
    {
        private int x;
        private int y;

        public JoystickValue(int X, int Y)
        {
            x = X;
            y = Y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }
    }
}
