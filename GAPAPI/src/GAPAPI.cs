/*
 * Shared definitions for the client and the service. Constants and helpers build the pipe endpoint
 * address and recognize project and template file names. A ResultCode and Result pair reports the
 * outcome of each operation. Plain data structs carry the properties of projects, modules, sheets,
 * blocks and fields. Most result structs pair a Result with a Value or Details payload, and the
 * detail structs share the Status enum to rate each reported item. Being structs with public
 * fields, all of them are copied by value when passed or returned.
 */
using System;
namespace GAPAPI
{
	/// <summary>
	/// Holds name constants and pure string helpers; it keeps no state, so each call stands on its
	/// own.
	/// </summary>
	public static class API {
		public const string SERVICE_NAME = "APIService";

		public const string TEMPLATE_DOT_EXTENSION = ".Template";

		public const string PROJECT_EXTENSION = "GAP4";
		public const string PROJECT_DOT_EXTENSION = ".GAP4";

		public const string PROJECT_EXTENSION_3_0 = "GAP3";
		public const string PROJECT_DOT_EXTENSION_3_0 = ".GAP3";

		/// <summary>
		/// Suffix that IsProjectFileName also accepts straight after either project extension.
		/// </summary>
		public const string PROJECT_XMANIFEST = "$";
			

		/// <summary>
		/// Single-character delimiters exposed to callers; nothing in this class splits or joins
		/// with them.
		/// </summary>
		public const string MODULE_GROUP_SEPARATOR = "/";
		public const string REFERENCE_SEPARATOR = ":";
		public const string ALIAS_SEPARATOR = "@";
		public const string INVERT_SEPARATOR = "!";

		/// <summary>
		/// Uses SERVICE_NAME. Both overloads put the service name and the process id as the last
		/// two path segments, giving one endpoint per process; process 1234 gives a path ending in
		/// "/APIService/1234".
		/// </summary>
		public static string Uri(int processId)
		{
			return Uri(SERVICE_NAME, processId);
		}

		public static string Uri(string serviceName, int processId)
		{
			return $"net.pipe://localhost/GAP/{serviceName}/{processId}";
		}

		/// <summary>
		/// Suffix test with invariant culture, ignoring case, so "Plant.template" matches; a null
		/// fileName throws NullReferenceException because EndsWith is called on it.
		/// </summary>
		public static bool IsTemplateFileName(string fileName)
		{
			return fileName.EndsWith(TEMPLATE_DOT_EXTENSION, StringComparison.InvariantCultureIgnoreCase);
		}
		/// <summary>
		/// Accepts four endings, ignoring case: either project extension, with or without the
		/// PROJECT_XMANIFEST suffix. "Plant.gap3" and "Plant.GAP4$" pass, while "Plant.GAP4.bak"
		/// fails because only the end of the string is compared. The @"" prefix adds nothing to the
		/// concatenation.
		/// </summary>
		public static bool IsProjectFileName(string fileName)
		{
			return fileName.EndsWith(PROJECT_DOT_EXTENSION, StringComparison.InvariantCultureIgnoreCase) ||
				fileName.EndsWith(@"" + PROJECT_DOT_EXTENSION + PROJECT_XMANIFEST, StringComparison.InvariantCultureIgnoreCase) ||
				fileName.EndsWith(PROJECT_DOT_EXTENSION_3_0, StringComparison.InvariantCultureIgnoreCase) ||
				fileName.EndsWith(@"" + PROJECT_DOT_EXTENSION_3_0 + PROJECT_XMANIFEST, StringComparison.InvariantCultureIgnoreCase);
		}
	}

    /// <summary>
    /// SUCCESS is 0, so default(ResultCode), and therefore a zero-initialized Result or result
    /// struct, reads as SUCCESS rather than UNKNOWN.
    /// </summary>
    public enum ResultCode
    {
        UNKNOWN = -1,
        SUCCESS = 0,
        FAILED = 1,
        EXCEPTION = 2,
        BAD_ARGUMENT = 3,
        INVALID_STATE = 4,
        NOT_FOUND = 5,
        UNSAVED_CHANGES = 6,
        NOT_LICENSED = 7,
        SECURITY_LOCKOUT = 8,
        PROJECT_ARCHIVE_LOCKED = 9,
        NOT_SUPPORTED = 10
    }

    public struct Result
    {
        public ResultCode ResultCode;
        public string Details;

        /// <summary>
        /// Adds Details in parentheses only when it is non-null: FAILED with "no file" prints
        /// "FAILED (no file)", while a null Details formats as empty text and prints just "FAILED".
        /// An empty Details string still adds " ()".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}", ResultCode, Details != null ? " (" + Details + ")" : null);
        }
    }

    /// <summary>
    /// ToString shows only Value, so a failed call prints "False" with no sign of the Result.
    /// </summary>
    public struct BooleanResult
    {
        public Result Result;
        public bool Value;

        public override string ToString()
        {
            return $"{Value}";
        }
    }

    public struct IntegerResult
    {
        public Result Result;
        public int Value;

        public override string ToString()
        {
            return $"{Value}";
        }
    }

    public struct StringResult
    {
        public Result Result;
        public string Value;

        public override string ToString()
        {
            // Returns Value as is, which may be null.
            return Value;
        }
    }


    public struct StringArrayResult
    {
        public Result Result;
        public string[] Value;

        public override string ToString()
        {
			// Joins entries with a comma and no space, so {"A","B"} gives "A,B" and an empty array
			// gives an empty string.
			return string.Join(",", Value);
        }
    }

    public struct PublicationDetail
    {
        public string Revision;
        public string Date;
        public string cdrTimestamp;
        public string Approval;
        public string Description;

        public override string ToString()
        {
            // Falls back to empty text when Revision is null.
            return Revision ?? "";
        }
    }

    public struct PublicationsResult
    {
        public Result Result;
        public PublicationDetail[] Value;

        public override string ToString()
        {
            return $"{Value}";
        }
    }

    public enum RedundantCPULabel
    {
        L,
        R
    }

    /// <summary>
    /// Pairs the call's own outcome with an array of further Result values; it has no ToString
    /// override.
    /// </summary>
    public struct ResultArrayResult
    {
        public Result Result;
        public Result[] Value;
    }

    public struct TemplateProperties
    {
        public string FileName;
        public string ProductName;
        public string Version;
        public string DllRevision;
        public string BuildDate;
        public string TrunkProductName;
        public string TrunkVersion;
}

    public struct TemplatePropertiesResult
    {
        public Result Result;
        public TemplateProperties Value;

        public override string ToString()
        {
            return $"{Value}";
        }
    }

    /// <summary>
    /// Rating shared by CompletenessDetail, ProjectLoadDetail, DatabaseImportDetail,
    /// ImportTunableDetail and ErrorDetail. ERROR is 0, so a zero-initialized detail reads as
    /// ERROR.
    /// </summary>
    public enum Status
    {
        ERROR,
        WARNING,
        INFO,
        CHECKED,
        EQUAL,
        NOT_EQUAL,
		NO_ACTION,
		OTHER
    }

    public struct CompletenessDetail
    {
        public Status Status;
        public string ItemName;
        public string Module;
        public string Sheet;
        public string UserBlock;
        public string Value;
        public string Message;

        public override string ToString()
        {
            return $"{Status}";
        }
    }

    public struct CompletenessResult
    {
        public Result Result;
        /// <summary>
        /// Separate flag from Result.ResultCode; ToString shows only this flag, for example
        /// "False".
        /// </summary>
        public bool Passed;
        public CompletenessDetail[] Details;

        public override string ToString()
        {
            return $"{Passed}";
        }
    }

    public struct ProjectLoadDetail
    {
        public Status Status;
        public string Location;
        public string ItemName;
        public string Message;

        public override string ToString()
        {
            return $"{Status}";
        }
    }

    public struct ProjectLoadResult
    {
        public Result Result;
        public ProjectLoadDetail[] Details;

        public override string ToString()
        {
            return $"{Details}";
        }
    }

	/// <summary>
	/// Export settings for one module, changed through the setters below. As a struct, a setter
	/// called on a copy, such as a local taken from ModuleExportSpecResult.Value, changes only that
	/// copy. Zero-initialized fields mean ReadOnly edit protection, Default build protection and a
	/// null SheetVisibility array.
	/// </summary>
	public struct ModuleExportSpec
	{
		public string ModuleName;

		/// <summary>
		/// ReadOnly is 0, so both edit-protection fields start as ReadOnly.
		/// </summary>
		public enum EditProtection
		{
			ReadOnly,
			UnChanged,
		}

		public enum BuildProtection
		{
			Default,
			BuildDisabled,
			BuildEnabled
		}

		public enum Visibility
		{
			Default,
			Hidden,
			Visible
		}

		public EditProtection ModuleEditProtection;
		public BuildProtection ModuleBuildProtection;
		/// <summary>
		/// One entry per sheet, indexed by sheet number minus one; it must be allocated, and large
		/// enough, before the sheet setters are called.
		/// </summary>
		public Visibility[] SheetVisibility;
		public EditProtection ParameterizationEditProtection;

		public void SetEditProtectionReadOnly()
		{
			ModuleEditProtection = EditProtection.ReadOnly;
		}

		public void SetEditProtectionUnChanged()
		{
			ModuleEditProtection = EditProtection.UnChanged;
		}

		public void SetBuildProtectionDefault()
		{
			ModuleBuildProtection = BuildProtection.Default;
		}

		public void SetBuildDisabled()
		{
			ModuleBuildProtection = BuildProtection.BuildDisabled;
		}

		public void SetBuildEnabled()
		{
			ModuleBuildProtection = BuildProtection.BuildEnabled;
		}

		/// <summary>
		/// Sheet numbers are 1-based: sheet 1 writes index 0 and sheet 3 writes index 2. A sheet
		/// number of 0, or one past the array length, throws IndexOutOfRangeException, and a null
		/// array throws NullReferenceException; the same holds for the two setters below.
		/// </summary>
		public void SetSheetVisibilityDefault(int sheetNumber)
		{
			SheetVisibility[sheetNumber - 1] = Visibility.Default;
		}

		public void SetSheetHidden(int sheetNumber)
		{
			SheetVisibility[sheetNumber - 1] = Visibility.Hidden;
		}

		public void SetSheetVisible(int sheetNumber)
		{
			SheetVisibility[sheetNumber - 1] = Visibility.Visible;
		}

		public void SetParameterizationEditProtectionReadOnly()
		{
			ParameterizationEditProtection = EditProtection.ReadOnly;
		}

		public void SetParameterizationEditProtectionUnChanged()
		{
			ParameterizationEditProtection = EditProtection.UnChanged;
		}

	}

	public struct DatabaseImportDetail
    {
        public Status Status;
        public string ItemName;
        public string Module;
        public string Sheet;
        public string UserBlock;
        public string Value;
        public string Message;

        public override string ToString()
        {
            return $"{Status}";
        }
    }

    public struct DatabaseImportResult
    {
        public Result Result;
        public DatabaseImportDetail[] Details;

        public override string ToString()
        {
            return $"{Details}";
        }
    }

    public struct ImportTunableDetail
    {
        public string Name;
        public Status Status;
        public string Category;
        public string BlockName;
        public string Field;
        public string Module;
        public string Sheet;
        public string GAPValue;
        public string ImportValue;
        public string Range;
        public string Message;

        public override string ToString()
        {
            return Name ?? "";
        }
    }

    public struct ImportTunablesResult
    {
        public Result Result;
        public ImportTunableDetail[] Details;

        public override string ToString()
        {
            return $"{Details}";
        }
    }

	public struct Bounds
	{
		public int X;
		public int Y;
		public int W;
		public int H;

		public override string ToString()
		{
			// Doubled braces print literal braces, so X 1, Y 2, W 30, H 40 gives "{X = 1 Y = 2 W =
			// 30 H = 40}".
			return $"{{X = {X} Y = {Y} W = {W} H = {H}}}";
		}
	}

	public struct BoundsResult
	{
		public Result Result;
		public Bounds Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct ProjectProperties
	{
		public string Name;
		public bool ExternalMode;
		public string CoverSheetSize;
		public string Title;
		public string CompanyName;
		public string CompanyInfo;
		public string ProjectNumber;
		public string ItemNumber;
		public string CodeIdentNo;
		public string Comments;
		public string CoverSheetNotice;
		public bool IsPublished;
		public bool HasBeenPublished;
		public string LastPublishRevision;
		public string LastPublishDate;
		public string LastSaveDate;
		public string CdrTimestamp;
		public string DefaultCdrFileSpec;
		public string EffectiveCdrFileName;
		public string CoderExecutablePath;
		public string NetsimCoderExecutablePath;
		public string NetSim_ExecutablePath;
		public string NetSim_Options;

		public override string ToString()
		{
			// Returns Name, which may be null.
			return Name;
		}
	}

	public struct ProjectPropertiesResult
	{
		public Result Result;
		public ProjectProperties Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct ModuleProperties
	{
		public string Name;
		public int NumSheets;
		public string CoverSheetSize;
		public string Title;
		public string CompanyName;
		public string CompanyInfo;
		public string ProjectNumber;
		public string ItemNumber;
		public string CodeIdentNo;
		public string Comments;
		public string CoverSheetNotice;
		public string SheetNotice;
		public bool IsPublished;
		public bool HasBeenPublished;
		public string LastPublishRevision;
		public string LastPublishDate;
		public string LastSaveDate;
		public string CdrTimestamp;
		public int SavesSinceLastPublish;
		public int SavesSinceNew;
		public string ExternalBaseTimestamp;
		public string ExternalDirectory;
		public string EffectiveExternalFilename;
		public bool IsReadOnly;
		public bool HasPassword;
		public bool IsLocked;
		public bool DisallowBuildWhenLocked;

		public override string ToString()
		{
			return Name;
		}
	}

	public struct ModulePropertiesResult
	{
		public Result Result;
		public ModuleProperties Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct SheetProperties
	{
		public string Category;
		public string Description;
		public string LongDescription;
		public string Comments;
		public string SizeName;
		public Bounds DrawingBounds;
		public string LastPublishRevision;
		public string LastPublishDate;
		public string LastSaveDate;
		public string CdrTimestamp;
		public int SavesSinceLastPublish;
		public int SavesSinceNew;
		public bool AllowViewWhenLocked;

		public override string ToString()
		{
			// Concatenation treats null as empty: Category "Logic" and Description "Main" give
			// "Logic (Main)", and both null give " ()".
			return Category + " (" + Description + ")";
		}
	}

	public struct SheetPropertiesResult
	{
		public Result Result;
		public SheetProperties Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct BlockProperties
	{
		public string Name;
		public string Type;
		public bool IsUserBlock;
		public bool IsCUserBlock;
		public string UserBlockType;
		public string UserBlockBaseType;
		public bool IsHardwareBlock;
		public string Category;
		public string BlockName;
		public string Rategroup;
		public string DataType;
		public bool ConstantValueDisallowed;
		public bool TunableValueDisallowed;
		public bool ReferenceValueDisallowed;
		public string LiteralValues;
		public string LowUserLimit;
		public string HighUserLimit;
		public string UserDefaultValue;
		public string ExpectedReferenceValue;
		public bool IsParameterizationDisabled;
		public string Description;
		public string Group;
		public string Usage;
		public string Units;
		public string DocumentationStyle;
		public bool IsDescriptionShown;
		public bool IsGroupShown;
		public bool IsUsageShown;
		public bool IsUnitsShown;
		public bool SuppressInputEncapsulationWarnings;
		public bool SuppressOutputEncapsulationWarnings;
		public string Module;
		public string Sheet;
		public int SheetNumber;
		/// <summary>
		/// Position and size held as four separate fields instead of a Bounds value, unlike
		/// SheetProperties.DrawingBounds.
		/// </summary>
		public int X;
		public int Y;
		public int W;
		public int H;

		public bool IsSpecialShape;
		public bool SupportsMinimumWidth;
		public int MinimumWidth;
		public override string ToString()
		{
			// Name "N1" and Type "T1" give "N1 (T1)"; null parts become empty text.
			return Name + " (" + Type + ")";
		}
	}

	public struct BlockPropertiesResult
	{
		public Result Result;
		public BlockProperties Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct FieldProperties
	{
		public string Name;
		public string FullName;
		public string BlockName;
		public string DataType;
		public bool AllowsConstant;
		public bool AllowsTunable;
		public bool AllowsReference;
		public bool IsMandatory;
		/// <summary>
		/// Reference-type member, so it may be null in a zero-initialized FieldProperties.
		/// </summary>
		public string[] AllowedValues;
		public string LowUserLimit;
		public string HighUserLimit;
		public string UserDefaultValue;
		public string ExpectedReferenceValue;
		public bool IsParameterizationDisabled;
		public bool IsShown;
		public bool IsConnectedByLink;
		public bool HasInvertBubble;
		public bool IsInputField;
		public string Value;
		public bool IsReference;
		public int NumReferences;
		public int RepeatNumber;
		public int GroupRepeatNumber;

		public override string ToString()
		{
			return FullName + " (" + DataType + ")";
		}
	}

	public struct FieldPropertiesResult
	{
		public Result Result;
		public FieldProperties Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public struct InputValueResult
	{
		public Result Result;
		public string Value;
		public bool HasInvertBubble;

		public override string ToString()
		{
			// The conditional binds more loosely than ??, so a null Value becomes empty text only
			// when the field is not inverted. With HasInvertBubble true, Value "A" gives "A
			// (Inverted)", and a null Value gives " (Inverted)" because concatenation treats null
			// as empty.
			return HasInvertBubble ? Value + " (Inverted)" : Value ?? "";
		}
	}

	public struct ErrorDetail
	{
		public Status Status;
		public string ItemName;
		public string Value;
		public string Message;

		public override string ToString()
		{
			return $"{Status}";
		}
	}

	public struct ErrorResult
	{
		public Result Result;
		public ErrorDetail[] Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	/// <summary>
	/// Carries a ModuleExportSpec by value and, unlike most result structs here, has no ToString
	/// override.
	/// </summary>
	public struct ModuleExportSpecResult
	{
		public Result Result;
		public ModuleExportSpec Value;

	}
}
