using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>An object's image-recognition set: the images of ImageManager in set 'recognition'.</summary>
    public static class ImageRecognitionManager
    {
        public static List<Dictionary<string, object>> GetImages(object objectId, string objectName, int? imageId, string additionalWhere, string imageClassId)
            => ImageManager.GetImages($"{objectId}", objectName, imageId, additionalWhere, imageClassId, "recognition");

        public static Dictionary<string, object> SetImage(string objectName, object objectId, string name, string base64, bool ignoreIfExists, ConfToken token, string imageClassId)
            => ImageManager.SetImage(objectName, $"{objectId}", name, base64, ignoreIfExists, token, imageClassId, "", null, null, "recognition");

        public static bool RemoveImage(int imageId, string objectName) => ImageManager.RemoveImage(imageId, objectName, null, null, "recognition");

        public static Dictionary<string, object> UpdateImage(int imageId, bool mainImage, int orderNumber, string objectName)
            => ImageManager.UpdateImage(imageId, mainImage, orderNumber, objectName, "recognition");

        public static int RemoveAllImages(string objectName, object objectId, string additionalWhere, string imageClassId)
            => ImageManager.RemoveAllImages(objectName, $"{objectId}", additionalWhere, imageClassId, "recognition");

        public static string DownloadAllImages(string objectName, object objectId, string additionalWhere, string imageClassId)
            => ImageManager.DownloadAllImages(objectName, $"{objectId}", additionalWhere, imageClassId, "recognition");
    }
}
