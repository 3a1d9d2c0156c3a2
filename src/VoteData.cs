/*
 * Plain holder pairing a vote id with an image and JSON.
 */
using Newtonsoft.Json.Linq;

using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyClassServer
{
    public class VoteData
    {
        public string id;
        public BitmapImage img;
        public JObject playable;
    }
}
