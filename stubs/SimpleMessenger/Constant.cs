// Stand-in for the third-party SimpleMessenger TCP library: see Client.cs.
namespace SimpleMessenger
{
    public static class Constant
    {
        /// <summary>The simplified Chinese (GB2312) encoding that the lanes speak.</summary>
        public const string SimplifiedChineseCode = "GB2312";
    }
}
