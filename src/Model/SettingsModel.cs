/*
 * Holds the user settings as observable properties: each setter stores the value and raises
 * PropertyChanged with its own name only when it differs, so writing the same value again notifies
 * nobody. It covers the receive folder, the automatic transfer, download, rename and print
 * switches, the overlay mode, three template image paths and the rectangle where ApplyPhoto places
 * the photo. TemplatePosition shows that rectangle as one comma-separated text and writes back
 * through the four rectangle properties.
 */
namespace QuadaVel.Matrix.Model
{
    public class SettingsModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The three overlay choices; the setting starts at OverlayPhoto.
        /// </summary>
        public enum TemplateType { None, OverlayPhoto, OverlayTemplate};
        public enum TemplatePathType { Horizontal, Vertical, Template};

        private string defaultFolder;

        public string DefaultFolder
        {
            get { return defaultFolder; }
            set
            {
                if (defaultFolder != value)
                {
                    defaultFolder = value;
                    RaisePropertyChanged("DefaultFolder");
                }
            }
        }

        /// <summary>
        /// Both AutoTransmit and AutoDownload start switched on, and the other switches start off.
        /// </summary>
        private bool autoTransmit = true;

        public bool AutoTransmit
        {
            get { return autoTransmit; }
            set
            {
                if(autoTransmit!=value)
                {
                    autoTransmit = value;
                    RaisePropertyChanged("AutoTransmit");
                }
            }
        }

        private int downloadDelay;

        public int DownloadDelay
        {
            get { return downloadDelay; }
            set
            {
                if(downloadDelay!=value)
                {
                    downloadDelay = value;
                    RaisePropertyChanged("DownloadDelay");
                }
            }
        }

        private int maxConcurrentSelected;

        public int MaxConcurrentSelected
        {
            get { return maxConcurrentSelected; }
            set
            {
                if(maxConcurrentSelected!=value)
                {
                    maxConcurrentSelected = value;
                    RaisePropertyChanged("MaxConcurrentSelected");
                }
            }
        }

        private bool autoRename;

        public bool AutoRename
        {
            get { return autoRename; }
            set
            {
                if(autoRename!=value)
                {
                    autoRename = value;
                    RaisePropertyChanged("AutoRename");
                }
            }
        }

        private bool autoDownload = true;

        public bool AutoDownload
        {
            get { return autoDownload; }
            set
            {
                if (autoDownload != value)
                {
                    autoDownload = value;
                    RaisePropertyChanged("AutoDownload");
                }
            }
        }

        private bool autoPrint;

        public bool AutoPrint
        {
            get { return autoPrint; }
            set
            {
                if (autoPrint != value)
                {
                    autoPrint = value;
                    RaisePropertyChanged("AutoPrint");
                }
            }
        }

        private TemplateType rbtnTemplateType = TemplateType.OverlayPhoto;

        public TemplateType RbtnTemplateType
        {
            get { return rbtnTemplateType; }
            set
            {
                if (rbtnTemplateType != value)
                {
                    rbtnTemplateType = value;
                    RaisePropertyChanged("RbtnTemplateType");
                }
            }
        }

        /// <summary>
        /// The template paths start empty, so applying a frame before one is chosen fails to load
        /// the image, and ImageProcessing logs the error.
        /// </summary>
        private string templateHorizontalPath = "";

        public string TemplateHorizontalPath
        {
            get { return templateHorizontalPath; }
            set
            {
                if (templateHorizontalPath != value)
                {
                    templateHorizontalPath = value;
                    RaisePropertyChanged("TemplateHorizontalPath");
                }
            }
        }

        /// <summary>
        /// ApplyPhotoFrame uses this template for photos tagged 6 or 8, and the horizontal one for
        /// every other tag.
        /// </summary>
        private string templateVerticalPath = "";

        public string TemplateVerticalPath
        {
            get { return templateVerticalPath; }
            set
            {
                if (templateVerticalPath != value)
                {
                    templateVerticalPath = value;
                    RaisePropertyChanged("TemplateVerticalPath");
                }
            }
        }

        /// <summary>
        /// The single template that ApplyPhoto draws over the scaled photo.
        /// </summary>
        private string templatePath = "";

        public string TemplatePath
        {
            get { return templatePath; }
            set
            {
                if (templatePath != value)
                {
                    templatePath = value;
                    RaisePropertyChanged("TemplatePath");
                }
            }
        }

        /// <summary>
        /// X, Y, width and height, in template pixels, form the rectangle that ApplyPhoto draws the
        /// photo into.
        /// </summary>
        private int  templateX;

        public int TemplateX
        {
            get { return templateX; }
            set
            {
                if (templateX != value)
                {
                    templateX = value;
                    RaisePropertyChanged("TemplateX");
                }
            }
        }
        private int templateY;

        public int TemplateY
        {
            get { return templateY; }
            set
            {
                if (templateY != value)
                {
                    templateY = value;
                    RaisePropertyChanged("TemplateY");
                }
            }
        }

        private int templateWidth;

        public int TemplateWidth
        {
            get { return templateWidth; }
            set
            {
                if (templateWidth != value)
                {
                    templateWidth = value;
                    RaisePropertyChanged("TemplateWidth");
                }
            }
        }

        private int templateHeight;

        public int TemplateHeight
        {
            get { return templateHeight; }
            set
            {
                if (templateHeight != value)
                {
                    templateHeight = value;
                    RaisePropertyChanged("TemplateHeight");
                }
            }
        }

        /// <summary>
        /// "10,20,300,400" means X 10, Y 20, width 300 and height 400.
        /// </summary>
        public string TemplatePosition
        {
            // Built from the four fields, so it always reflects the current X, Y, width and height.
            get { return $"{templateX},{templateY},{templateWidth},{templateHeight}"; }
            set
            {
                // Compared against the getter, so setting the same text after editing X directly
                // parses it again.
                if (TemplatePosition != value)
                {
                    // "10,20,300" leaves height 0, "10,x,5,5" gives Y 0 because a failed TryParse
                    // writes 0, and any parts after the fourth are ignored.
                    string[] parts = value.Split(',');
                    int[] numbers = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        numbers[i] = 0;
                        if (i < parts.Length)
                            int.TryParse(parts[i], out numbers[i]);
                    }
                    // Each value goes through its own property and raises its own notification; no
                    // notification is raised for TemplatePosition itself.
                    TemplateX = numbers[0];
                    TemplateY = numbers[1];
                    TemplateWidth = numbers[2];
                    TemplateHeight = numbers[3];
                }
            }
        }
    }
}
