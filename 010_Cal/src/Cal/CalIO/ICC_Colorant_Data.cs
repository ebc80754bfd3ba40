namespace Cal.CalIO
{
    /// <summary>
    /// White, black and primary XYZ (white Y = 1) written into an ICC profile.
    /// </summary>
    public struct ICC_Colorant_Data
    {
        public float White_X;
        public float White_Y;
        public float White_Z;
        public float Black_X;
        public float Black_Y;
        public float Black_Z;
        public float Red_X;
        public float Red_Y;
        public float Red_Z;
        public float Green_X;
        public float Green_Y;
        public float Green_Z;
        public float Blue_X;
        public float Blue_Y;
        public float Blue_Z;
    }
}
