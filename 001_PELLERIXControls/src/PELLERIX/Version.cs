namespace PELLERIX
{
    /// <summary>
    /// Constants shared across the product family. Inside namespace PELLERIX an unqualified Version
    /// resolves to this class, not System.Version, so code there that needs the framework type must
    /// qualify it.
    /// </summary>
    internal class Version
    {
        public const string Company = "Example Software Development";
        public const string Copyright_2026 = "Copyright © 2026 Example Author";
        public const string Copyright_2025 = "Copyright © 2025-2026 Example Author";
        public const string Copyright_2024 = "Copyright © 2024-2026 Example Author";
        public const string Copyright_2023 = "Copyright © 2023-2026 Example Author";
        public const string Copyright_2022 = "Copyright © 2022-2026 Example Author";
        public const string Copyright_2021 = "Copyright © 2021-2026 Example Author";
        public const string Copyright_2020 = "Copyright © 2020-2026 Example Author";
        public const string Copyright_2019 = "Copyright © 2019-2026 Example Author";
        public const string Copyright_2018 = "Copyright © 2018-2026 Example Author";
        public const string Copyright_2017 = "Copyright © 2017-2026 Example Author";
        public const string Copyright_2016 = "Copyright © 2016-2026 Example Author";
        public const string Copyright_2015 = "Copyright © 2015-2026 Example Author";
        public const string Copyright_2014 = "Copyright © 2014-2026 Example Author";
        public const string Copyright_2013 = "Copyright © 2013-2026 Example Author";
        public const string Copyright_2012 = "Copyright © 2012-2026 Example Author";
        public const string Copyright_2011 = "Copyright © 2011-2026 Example Author";
        public const string Copyright_2010 = "Copyright © 2010-2026 Example Author";
        public const string Copyright_2009 = "Copyright © 2009-2026 Example Author";
        /// <summary>
        /// Plain build and version strings with no matching integer form here.
        /// </summary>
        public const string LibraryBuildVersion = "301";
        public const string FirmwareUpdateVersion = "89";
        public const string KWTVersion = "18";
        /// <summary>
        /// Each integer code is a separate literal from its strings, so the two must be updated
        /// together. Example: KWT3 has integer 30422, minor "4" and version "22", which reads as
        /// 3×10000 + 0×1000 + 4×100 + 22.
        /// </summary>
        public const int KWTIntVersion = 20518;
        public const string KWT3MinorVersion = "4";
        public const string KWT3Version = "22";
        public const int KWT3IntVersion = 30422;
        public const string WTPMinorVersion = "0";
        public const string WTPVersion = "0";
        public const int WTPIntVersion = 40000;
        public const string KWTServerVersion = "46";
        public const string RaceViewerSubVersion = "8";
        public const string RaceViewerBuildNumber = "31";
        public const string ControlPointVersion = "6";
        public const string CBWSubVersion = "2";
        public const string CBWBuildNumber = "7";
        public const string KWTremoteSubVersion = "7";
        public const string KWTremoteBuildNumber = "17";
        public const int KWTremoteIntVersion = 10717;
        public const string KWTmobileSubVersion = "0";
        public const string KWTmobileBuildNumber = "1";
        public const int KWTmobileIntVersion = 30001;
        public const string KWTDBUtilSubVersion = "4";
        public const string KWTDBUtilBuildNumber = "4";
        public const string RLVToolSubVersion = "1";
        public const string RLVToolBuildNumber = "4";
        public const string MTSSupportToolSubVersion = "4";
        public const string MTSSupportToolBuildNumber = "34";
        /// <summary>
        /// Full dotted versions kept as strings, some paired with an integer code below or above.
        /// </summary>
        public const string PELLERIXTracerAppVersion = "1.0.1.10";
        public const int PELLERIXTracerAppIntVersion = 10110;
        public const string PELLERIXFileMergeVersion = "1.0.0.2";
        public const string PELLERIXCryptorVersion = "1.0.2.2";
        public const string WWScommerceVersion = "1.0.0.3";
        public const string WTPCourseThumbVersion = "1.0.0.8";
        public const string WTPPortalVersion = "2.0.6.58";
        public const string WTPForumVersion = "1.0.1.9";
        public const string TrainingPortalVersion = "1.0.2.11";
        public const string RLVPortalVersion = "1.0.0.1";
        public const int TourCreatorIntVersion = 50002;
        public const string TourCreatorVersion = "5.0.0.2";
        public const int TourTrainerIntVersion = 10000;
        public const string TourTrainerVersion = "1.0.0.0";
        public const int CupManagerIntVersion = 10219;
        public const string CupManagerVersion = "1.0.2.19";
        /// <summary>
        /// Referencing code must use these member names exactly as spelled here.
        /// </summary>
        public const int MetricsIntVerion = 10000;
        public const string MetricsVerion = "1.0.0.0";

        /// <summary>
        /// Every member is a const reached through the type name, so an instance carries no state.
        /// </summary>
        public Version()
        {
        }
    }
}
