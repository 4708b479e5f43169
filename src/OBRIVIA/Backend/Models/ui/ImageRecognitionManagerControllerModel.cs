using Images = flxInterfaces.Models.ui.ImageManagerControllerModel;

namespace OBRIVIA.Backend.Models.ui
{
    public class ImageRecognitionManagerControllerModel
    {
        public class GetImages : Images.GetImages { }
        public class SetImage : Images.SetImage { }
        public class RemoveImage : Images.RemoveImage { }
        public class UpdateImage : Images.UpdateImage { }
        public class RemoveAllImages : Images.RemoveAllImages { }
        public class DownloadAllImages : Images.DownloadAllImages { }
    }
}
