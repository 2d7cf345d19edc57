namespace RenvaLin
{
    using System.Drawing;
    using stdole;                      // used for IPictureDisp

    /// <summary>
    /// Contains helper methods to ease dealing with pictures and images
    /// </summary>
    internal class ImageConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// AxHost is subclassed only to reach its protected static GetIPictureDispFromPicture.
        /// </summary>
        internal ImageConverter() : base("63109182-966B-4e3c-A8B2-8BC4A88D221C")
        {
        }

        /// <summary>
        /// converts an <see cref="Image"/> into an <see cref="stdole.IPictureDisp"/>
        /// </summary>
        /// <param name="image"><see cref="Image"/> that should be converted</param>
        /// <returns>an IPictureDisp object</returns>
        public static IPictureDisp GetIPictureDispFromImage(Image image)
        {
            // Static, so no instance is needed. VSPlugin casts the result to StdPicture for the
            // command button.
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
