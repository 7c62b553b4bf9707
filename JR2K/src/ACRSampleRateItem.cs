/*
 * Pairs a display label with a sample interval in seconds, both set together by the constructor.
 */
namespace ACR.JR2K
{
    public class ACRSampleRateItem
    {
        public string Text = "";
        public int Seconds ; 
        public ACRSampleRateItem(string txt, int secs)
        {
            Text = txt;
            Seconds = secs;
        }
    }
}
