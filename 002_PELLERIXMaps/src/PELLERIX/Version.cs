namespace PELLERIX
{
    /// <summary>
    /// Every member is const, so the C# compiler copies each value into any assembly that reads it.
    /// After a value changes, each referencing project must be rebuilt, or it keeps the old value.
    /// </summary>
    class Version
    {
        public const string Company = "Jane Example Softwareentwicklung";
        /// <summary>
        /// There is one notice per first year of a range, and all of them share the same closing
        /// year. Moving that closing year means editing every one of these lines, and the name in
        /// them must match the one in Company.
        /// </summary>
        public const string Copyright_2025 = "Copyright © 2025 Jane Example";
        public const string Copyright_2024 = "Copyright © 2024-2025 Jane Example";
        public const string Copyright_2023 = "Copyright © 2023-2025 Jane Example";
        public const string Copyright_2022 = "Copyright © 2022-2025 Jane Example";
        public const string Copyright_2021 = "Copyright © 2021-2025 Jane Example";
        public const string Copyright_2020 = "Copyright © 2020-2025 Jane Example";
        public const string Copyright_2019 = "Copyright © 2019-2025 Jane Example";
        public const string Copyright_2018 = "Copyright © 2018-2025 Jane Example";
        public const string Copyright_2017 = "Copyright © 2017-2025 Jane Example";
        public const string Copyright_2016 = "Copyright © 2016-2025 Jane Example";
        public const string Copyright_2015 = "Copyright © 2015-2025 Jane Example";
        public const string Copyright_2014 = "Copyright © 2014-2025 Jane Example";
        public const string Copyright_2013 = "Copyright © 2013-2025 Jane Example";
        public const string Copyright_2012 = "Copyright © 2012-2025 Jane Example";
        public const string Copyright_2011 = "Copyright © 2011-2025 Jane Example";
        public const string Copyright_2010 = "Copyright © 2010-2025 Jane Example";
        public const string Copyright_2009 = "Copyright © 2009-2025 Jane Example";
        /// <summary>
        /// Version parts are kept as separate strings rather than one dotted value, so callers join
        /// them into whatever display form they need.
        /// </summary>
        public const string LibraryBuildVersion = "295";
        public const string FirmwareUpdateVersion = "89";
        public const string KWTVersion = "18";
        /// <summary>
        /// The integer form is its own literal and is not computed from the neighbouring strings. A
        /// release bump must update the string and the integer together to keep them consistent.
        /// </summary>
        public const int KWTIntVersion = 20518;
        public const string KWT3MinorVersion = "4";
        public const string KWT3Version = "20";
        public const int KWT3IntVersion = 30420;
        public const string WTPMinorVersion = "0";
        public const string WTPVersion = "0";
        public const int WTPIntVersion = 40000;
        public const string KWTServerVersion = "45";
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
        public const string MTSSupportToolBuildNumber = "32";
        /// <summary>
        /// The dotted string and the integer beside it are separate literals, and neither is parsed
        /// from the other, so both need editing on each release.
        /// </summary>
        public const string PELLERIXTracerAppVersion = "1.0.1.10";
        public const int PELLERIXTracerAppIntVersion = 10110;
        public const string PELLERIXFileMergeVersion = "1.0.0.2";
        public const string PELLERIXCryptorVersion = "1.0.1.1";
        public const string WWScommerceVersion = "1.0.0.3";
        public const string WTPCourseThumbVersion = "1.0.0.6";
        public const string WTPPortalVersion = "2.0.6.56";
        public const string WTPForumVersion = "1.0.1.7";
        public const string TrainingPortalVersion = "1.0.2.10";
        public const string RLVPortalVersion = "1.0.0.0";
        /// <summary>
        /// Here the integer is declared before its dotted string, unlike the tracer app pair above.
        /// Both still have to be changed together.
        /// </summary>
        public const int TourCreatorIntVersion = 50002;
        public const string TourCreatorVersion = "5.0.0.2";
        public const int CupManagerIntVersion = 10219;
        public const string CupManagerVersion = "1.0.2.19";
        public const int MetricsIntVerion = 10000;
        public const string MetricsVerion = "1.0.0.0";
    }
}
