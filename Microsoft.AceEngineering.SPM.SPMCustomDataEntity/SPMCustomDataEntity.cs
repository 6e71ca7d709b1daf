/*
 * Declares plain data-carrier classes in one namespace. Each class pairs private fields with
 * public get/set properties and holds no logic of its own. No class calls another or shares state
 * with it, so nothing depends on call order: callers fill an instance by setting properties and
 * read the same values back. Setters store values without checks, so null, empty or negative input
 * passes straight through. Unset fields keep the language defaults (null strings, zero numbers,
 * false flags) unless an initializer gives string.Empty.
 */
using System;

namespace Microsoft.AceEngineering.SPM.SPMCustomDataEntity
{
	#region ScoreRangeTaskCDE
	/// <summary>
	/// Holds three string values, each null until set and returned exactly as last assigned.
	/// </summary>
	public class ScoreRangeTaskCDE
	{
		#region Variables
		private string taskID;
		private string lifeCycleName;
		private string taskName;
		#endregion
	 
		#region Properties
		public  string TaskID
		{
			get{return taskID;}
			set{taskID = value;}
		}
		
		public string LifeCycleName
		{
			get{return lifeCycleName;}
			set{lifeCycleName = value;}
		}
		
		public  string TaskName
		{
			get{return taskName;}
			set{taskName = value;}
		}
		#endregion

	}
	#endregion
	#region CategoryCDE
	/// <summary>
	/// QuestionCategoryID is typed as string, unlike the int IDs in ApplicationCDE, so it accepts
	/// any text and no numeric check is made on it.
	/// </summary>
	public class CategoryCDE
	{
		#region Variables
		private string questionCategoryID;
		private string categoryName;
		#endregion
	 
		#region Properties
		public string CategoryName
		{
			get{return categoryName;}
			set{categoryName = value;}
		}
		public string QuestionCategoryID
		{
			get{return questionCategoryID;}
			set{questionCategoryID = value;}
		}
		#endregion

	}
	#endregion
	#region ApplicationAttributeCDE
	/// <summary>
	/// ApplicationID reads 0 and Status reads false until they are set. Nothing here ties this ID
	/// to an ApplicationCDE instance, so any link between them is only by equal values.
	/// </summary>
	public class ApplicationAttributeCDE
	{
		private string _attributeName;
		private bool _status;
		private int _applicationID;
		private string _createdBy;
		private string _modifiedBy;

		public string AttributeName
		{
			get{return _attributeName;}
			set{_attributeName = value;}
		}

		public string CreatedBy
		{
			get{return _createdBy;}
			set{_createdBy = value;}
		}

		public string ModifiedBy
		{
			get{return _modifiedBy;}
			set{_modifiedBy = value;}
		}

		public bool Status
		{
			get{return _status;}
			set{_status = value;}
		}

		public int  ApplicationID
		{
			get{return _applicationID;}
			set{_applicationID = value;} 
		}
	}
	#endregion
	#region ApplicationCDE
	/// <summary>
	/// This is the widest record here. Start, completion and actual completion dates are kept as
	/// strings, so they hold whatever text the setter received, and nothing parses, validates or
	/// orders them.
	/// </summary>
	public class ApplicationCDE
	{
		#region Variables
		private string _applicationName;
		private string _version;
		private int _applicationID;
		private string _description;
		private string _startDate;
		private string _completionDate;
		private string _actualcompletedDate;
		private string _organizationName;
		private int _orgID;
		private string _milestone;
		private int _finalStatus; 
		private bool _active;
		private string _createdBy;
		private string _modifiedBy;
		private string _locked;
		private string _assessmentData;
		/// <summary>
		/// The untyped ArrayList is null until assigned, and its items come back as object, so
		/// readers must cast each element.
		/// </summary>
		private System.Collections.ArrayList  _appNameList;
		private string _contactAlias;
		#endregion

		#region Properties
		/// <summary>
		/// The getter returns the same list reference that was assigned, so items added through
		/// either reference are seen by both.
		/// </summary>
		public System.Collections.ArrayList  ApplicationNameList
		{ 
			set{this._appNameList = value;}
			get{return this._appNameList;}

		}

		public string ApplicationName
		{
			get{return _applicationName;}
			set{_applicationName = value;}
		}

		public string ContactAlias
		{
			get{return _contactAlias;}
			set{_contactAlias=value;}
		}

		public string AssessmentData
		{
			get{return _assessmentData ;}
			set{_assessmentData=value;}
		}

		/// <summary>
		/// Locked is a string rather than a bool, so any text is accepted, and it reads null when
		/// unset.
		/// </summary>
		public string Locked
		{
			get{return _locked ;}
			set{_locked=value;}
		}

		public int ApplicationID
		{
			get{return _applicationID;}
			set{_applicationID = value;}
		}

		/// <summary>
		/// Version and ApplicationVersion both read and write the single _version field. For
		/// example, setting Version to "2.0" makes ApplicationVersion return "2.0" as well. Giving
		/// either property its own field would break that mirroring.
		/// </summary>
		public string Version
		{
			get{return _version;}
			set{_version = value;}
		}

		/// <summary>
		/// Applciation Version
		/// </summary>
		public string ApplicationVersion
		{			
			get{return _version;}
			set{_version = value;}
		}

		public string Description
		{
			get{return _description;}
			set{_description = value;}
		}

		public string StartDate
		{
			get{return _startDate;}
			set{_startDate = value;}
		}

		public string CompletionDate
		{
			get{return _completionDate;}
			set{_completionDate = value;}
		}

		public string ActualCompletedDate
		{
			get{return _actualcompletedDate;}
			set{_actualcompletedDate = value;}
		}

		public string OrganizationName
		{
			get{return _organizationName;}
			set{_organizationName = value;}
		}

		public int OrgID
		{
			get{return _orgID;}
			set{_orgID = value;}
		}

		public string Milestone
		{
			get{return _milestone;}
			set{_milestone = value;}
		}

		/// <summary>
		/// FinalStatus is a plain int that reads 0 until set. No range is enforced.
		/// </summary>
		public int FinalStatus
		{
			get{return _finalStatus;}
			set{_finalStatus = value;}
		}
		/// <summary>
		/// Active reads false on a new instance, so a record built without setting it appears
		/// inactive.
		/// </summary>
		public bool Active
		{
			get{return _active;}
			set{_active = value;}
		}

		public string CreatedBy
		{
			get{return _createdBy;}
			set{_createdBy = value;}
		}

		public string ModifiedBy
		{
			get{return _modifiedBy;}
			set{_modifiedBy = value;}
		}
		#endregion
	}

	#endregion
	#region ScoreCDE
	/// <summary>
	/// The numeric members differ in width: ThresholdValue is a long, ScoreID is an int, and
	/// ScoreRangeValue is a string stored as given.
	/// </summary>
	public  class ScoreCDE
	{
		#region Variables
		private string scoreName;
		private string rValue;			
		private long thValue;
		private int scoreID;
		#endregion

		#region Properties
		public string ScoreName
		{
			get{return scoreName;}
			set{scoreName = value;}
		}

		public long ThresholdValue
		{
			get{return thValue;}
			set{thValue = value;}
		}

		public string ScoreRangeValue
		{
			get{return rValue;}
			set{rValue = value;}
		}

		public int ScoreID
		{
			get{return scoreID;}
			set{scoreID = value;}
		}
		#endregion
	}

	#endregion
	#region SearchDataListCDE
	/// <summary>
	/// Score and StartDate are strings, so they are stored as text without conversion. AppID is the
	/// only numeric member and reads 0 until set.
	/// </summary>
	public class SearchDataListCDE
	{
		#region Variables
		private string appName;
		private string startDate;
		private string score;
		private string appVersion;
		private int appID;
		private string orgName;
		private string apprisk;
		#endregion

		#region Properties
		public string AppName
		{
			get{return appName;}
			set{appName = value;}
		}
		public string StartDate
		{
			get{return startDate;}
			set{startDate = value;}
		}
		public string Score
		{
			get{return score;}
			set{score = value;}
		}
		public string AppVersion
		{
			get{return appVersion;}
			set{appVersion = value;}
		}
		public int AppID
		{
			get{return appID;}
			set{appID = value;}
		}
		public string OrgName
		{
			get{return orgName;}
			set{orgName = value;}
		}
		public string AppRisk
		{
			get{return apprisk;}
			set{apprisk = value;}
		}
	
		#endregion
	}
	#endregion
	#region ContactTypeCDE
	/// <summary>
	/// Active is false until set, and ContactTypeID is a string, matching the string ContactTypeID
	/// in ApplicationContactCDE.
	/// </summary>
	public class ContactTypeCDE
	{
		#region Variables
				private string contactTypeID;
				private string contactType;
				private bool active;

		#endregion

		#region Properties
				public string ContactTypeID
		{
					get{return contactTypeID;}
					set{contactTypeID = value;}
				}
		public string ContactType
		{
					get{return contactType;}
					set{contactType = value;}
				}
		public bool Active
		{
					get{return active;}
					set{active = value;}
				}

		#endregion

	}
		#endregion
	#region OrganizationCDE
	/// <summary>
	/// orgName starts as string.Empty, so OrgName returns empty rather than null unless null is
	/// assigned. OrgID and ChildCount start at 0.
	/// </summary>
	public class OrganizationCDE
	{
		#region variables
		private string orgName = string.Empty;
		private int orgid;
		private int childCount;
		#endregion
 
		#region properties
		public string OrgName
		{
			get{return orgName;}
			set{orgName = value;}
		}
		public int OrgID
		{
			get{return orgid;}
			set{orgid = value;}
		}
		public int ChildCount
		{
			get{return childCount;}
			set{childCount = value;}
		}
		#endregion
	}
	#endregion
	#region ApplicationContactCDE
	/// <summary>
	/// The Serializable attribute lets formatter-based serialization copy every field, private ones
	/// included. The unmarked classes in this namespace are rejected by BinaryFormatter.
	/// </summary>
	[System.Serializable]
	public class ApplicationContactCDE
	{		
		#region Variables
		/// <summary>
		/// These fields have no access modifier, so they are private by default, the same as the
		/// explicitly private ones below.
		/// </summary>
		string alias ;
		/// <summary>
		/// RowNumber is an int that reads 0 until set.
		/// </summary>
		int rowNumber ;
		string name;
		string email;
		private string contactTypeName;
		private string contactTypeID;
		private bool active;
		#endregion
	 
		#region Properties
		public bool Active
		{
			get{return active;}
			set{active = value;}
		}
		public string Alias
		{
			get{return alias;}
			set{alias = value;}
		}
		public int RowNumber
		{
			get{return rowNumber;}
			set{rowNumber = value;}
		}
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		public string Email
		{
			get{return email;}
			set{email = value;}
		}
		public string ContactTypeName 
		{
			get{return contactTypeName;}
			set{contactTypeName = value;}
		}
		public string ContactTypeID
		{
			get{return contactTypeID ;}
			set{contactTypeID = value;}
		}
		#endregion

	}
	#endregion
	#region AdvSearchCDE
	/// <summary>
	/// Organization, Score and Page are ints that read 0 when unset. SortExpr and Attributes are
	/// strings kept exactly as assigned, with no parsing.
	/// </summary>
	public class AdvSearchCDE
	{
		#region variables
		string applicationName;		
		int organization;
		int score;
		string sortExpr;
		int page;
		string attributes;
		#endregion
 
		#region properties
		/// <summary>
		/// The property name stands as spelled. Code binding by name must use ApplicatioName.
		/// </summary>
		public string ApplicatioName 
		{
			get{return applicationName;}
			set{applicationName = value;}
		}
		public string Attributes
		{
			get{return attributes;}
			set{attributes = value;}
		}
		public int Organization
		{
			get{return organization;}
			set{organization = value;}

		}
		public int Score
		{
			get{return score;}
			set{ score = value;}
		}
		public string SortExpr
		{
			get{return sortExpr;}
			set{sortExpr = value;}
		}
		public int Page
		{
			get{return page;}
			set{ page = value;}
		}
		#endregion
	}
	#endregion
	#region UserCDE
	/// <summary>
	/// Holds user identity strings and two flags. Active and Admin both read false until set.
	/// </summary>
	public class UserCDE
	{
		#region Variables
		private string userName;
		private string userAlias;
		private string userEmail;
		private bool active;
		private bool admin;
		/// <summary>
		/// Time is a public field, not a property, so tools that enumerate properties, such as data
		/// binding, skip it. It reads DateTime.MinValue until assigned.
		/// </summary>
		public System.DateTime Time;
		#endregion
	 
		#region Properties
		public string UserName
		{
			get{return userName;}
			set{userName = value;}
		}
		public string UserAlias
		{
			get{return userAlias;}
			set{userAlias = value;}
		}
		public string UserEmail
		{
			get{return userEmail;}
			set{userEmail = value;}
		}
		public bool Active
		{
			get{return active;}
			set{active = value;}
		}

		public bool Admin
		{
			get{return admin;}
			set{admin = value;}
		}
		#endregion

	}
	#endregion
	#region PropertyCDE
	/// <summary>
	/// All three fields have explicit initializers. The strings start as string.Empty rather than
	/// null, and active = false matches the default a bool would have anyway.
	/// </summary>
	[System.Serializable]
	public class PropertyCDE
	{
		#region variables
		private string attributeName = string.Empty;
		private string attributeID = string.Empty;
		private bool active = false;
		#endregion
 
		#region properties
		public string AttributeID
		{
			get{return attributeID;}
			set{attributeID = value;}
		}
		public bool Active
		{
			get{return active;}
			set{active = value;}
		}
		public string AttributeName
		{
			get{return attributeName;}
			set{attributeName = value;}
		}
		
		#endregion
	}
	#endregion
	#region ThresholdCDE
	/// <summary>
	/// Both limits are ints that read 0 until set. Nothing here checks that one relates to the
	/// other.
	/// </summary>
	public class ThresholdCDE
	{
		#region Variables
		private int maxTotal;
		private int maxThreshold;
		#endregion
	 
		#region Properties
		public int MaxTotal
		{
			get{return maxTotal;}
			set{maxTotal = value;}
		}
		public int MaxThreshold
		{
			get{return maxThreshold;}
			set{maxThreshold = value;}
		}
		#endregion

	}
	#endregion
	#region AssesmentCDE
	/// <summary>
	/// SortOrder is a long that is only stored here; this class performs no sorting itself.
	/// </summary>
	public class AssesmentCDE
	{
		#region Variables
		private long sortOrder;
		private string category;
		private string question;
		private string answer;
		#endregion
	 
		#region Properties
		public long SortOrder
		{
			get{return sortOrder;}
			set{sortOrder = value;}
		}
		public string Category
		{
			get{return category;}
			set{category = value;}
		}
		public string Question
		{
			get{return question;}
			set{question = value;}
		}
		public string Answer
		{
			get{return answer;}
			set{answer = value;}
		}
		#endregion

	}
	#endregion
	#region UserADData
	/// <summary>
	/// The three strings are null until set. The shape matches the Name, Alias and Email members of
	/// ApplicationContactCDE, but there is no conversion between the two classes.
	/// </summary>
	public class UserADData
	{
		#region Variables
		private string name;
		private string alias;
		private string email;
		#endregion
	 
		#region Properties
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		public string Alias
		{
			get{return alias;}
			set{alias = value;}
		}
		public string Email
		{
			get{return email;}
			set{email = value;}
		}
		#endregion

	}
	#endregion
}
