/*
 SPM database (connection string "SPMSQL"): tables, seed rows, and the users' procedures.
 Load into an empty database:   psql -v ON_ERROR_STOP=1 -d SPM -f SPM.sql
 The other procedures live in parts/<area>.sql and are loaded after this file.

 Conventions that every procedure relies on
 - Each procedure X that the site calls is the function "X". Its argument names are the
   SqlParameter names without '@', written unquoted (so lower case, e.g. appid, orgid); the
   stand-in matches them case-insensitively. Table and column names are quoted mixed case, so
   an argument never clashes with a column ("UserName" is the column, username the argument).
 - Types: ids int4 (identity) or uuid, flags boolean, dates timestamp, text varchar.
   Result columns must be int4, not bigint: cast count(*)::int, row_number() OVER ()::int.
 - SQL Server compared text case-insensitively; here compare with lower() on both sides. The
   unique indexes below are on lower(...), so a duplicate name in another case is refused too.
   User aliases are stored lower case without a domain (CHECK below): the site signs people in
   as DOMAIN\alias and looks them up by lower(alias).
 - A uuid column accepts the page's upper-case GUID strings when cast (::uuid) and sends back
   a Guid; the pages filter DataViews by GUID, so keep id columns uuid in results.
 - Errors: RAISE EXCEPTION 'APMErrorNNN' (the codes in CommonProcess.APMErrorHandling).
 - Derived values have no column: a contact's or attribute's "active" is its ContactTypes /
   Attributes row's "Active"; OrgUseage is the count of child organizations plus applications;
   Milestone, a lifecycle's red/green status and a task's status come from "ApplicationTasks"
   ("CompletedDate" NULL = open); an application's score range (AppRisk) is the range with the
   lowest "ThresholdValue" >= its "Score"; "the assessment is published"
   (SPM_spAssessmentPublished = 0) means the staging tables hold the same categories,
   questions and answers as the published ones.

 Tables and the procedures that use them
 "Users"                      SPM_spValidateUser, APM_spGetUserAdmin, SPM_spGetUserbyUserAlias,
                              SPM_spSearchUser, SPM_spSearchUserByGUID, SPM_spUpdateUserByUserID
 "ContactTypes"               SPM_spGetActiveContactTypes, SPM_spGetInactiveContactTypes,
                              SPM_spInsertContactType, SPM_spUpdateContactType,
                              SPM_spUpdateContactTypeStatus, SPM_spSelectApplicationContacts,
                              SPM_spSelectApplicationDataByID, SPM_spInsertApplicationData,
                              SPM_spUpdateApplicationData
 "Attributes"                 SPM_spProperties, SPM_spUpdateAttributesStatus, SPM_spGetAttributes,
                              SPM_spSelectApplicationAttribute, SPM_spInsertApplicationData,
                              SPM_spUpdateApplicationData
 "Organizations"              APM_spSelectChildOrganizations, SPM_spGetOrgByOrgID,
                              SPM_spUpdateOrgByOrgID, SPM_spDeleteOrgByOrgID, SPM_spGetParentOrgs,
                              SPM_spGetFlatOrgList, SPM_spGetFlatOrgListAll,
                              SPM_spInsertApplicationData, SPM_spUpdateApplicationData,
                              SPM_spSelectApplicationData, SPM_spSelectApplicationDataByID,
                              SPM_spSearch, SPM_spSearchCount
 "Applications"               SPM_spInsertApplicationData, SPM_spUpdateApplicationData,
                              SPM_spSelectApplicationData, SPM_spSelectSearchApplicationData,
                              SPM_spSelectApplicationDataByID, SPM_spgetAppInfoByID,
                              SPM_spSearch, SPM_spSearchCount, SPM_spGetOrgByOrgID,
                              APM_spSelectChildOrganizations, SPM_spDeleteOrgByOrgID,
                              SPM_spaddResponses, SPM_spContactUser
 "ApplicationAttributes"      SPM_spInsertApplicationData, SPM_spUpdateApplicationData,
                              SPM_spSelectApplicationAttribute, SPM_spSearch, SPM_spSearchCount
 "ApplicationContacts"        SPM_spInsertApplicationData, SPM_spUpdateApplicationData,
                              SPM_spSelectApplicationContacts, SPM_spSelectApplicationDataByID,
                              SPM_spContactUser
 "QuestionCategories",        published assessment: SPM_spgetCategory, SPM_spgetQuestions,
 "Questions", "Answers"       SPM_spgetAnswers, SPM_spGetQuestionMaxAnswerWt, SPM_spaddResponses
                              (answer weights -> score), APM_spCreateStagingAssessment,
                              APM_spPublishStagingAssessment, SPM_spAssessmentPublished
 "StagingQuestionCategories", staging assessment: APM_spgetStagingCategory,
 "StagingQuestions",          APM_spgetStagingCategoryWSort, APM_spgetStagingQuestions,
 "StagingAnswers"             APM_spgetStagingAnswers, SPM_spUpdateCategories,
                              SPM_spDeleteCategories, SPM_spUploadAdminQuestionnaire,
                              APM_spCreateStagingAssessment, APM_spPublishStagingAssessment,
                              SPM_spAssessmentPublished, SPM_spAssessmentPublishable
 "Responses"                  SPM_spaddResponses, SPM_spgetAppInfoByID,
                              SPM_spGetAssesmentCategories, SPM_spGetAssesmentQuestions,
                              SPM_spGetAssesmentReport
 "ApplicationScores"          SPM_spaddResponses, SPM_spValidateScoreExists, SPM_spSearch,
                              SPM_spSearchCount
 "ScoreRanges"                SPM_spGetScoreRanges, SPM_spGetScoreCount, SPM_spInsertScoreRange,
                              SPM_spUpdateScoreRange, SPM_spDeleteScoreRanges,
                              SPM_spGetQuestionMaxAnswerWt, SPM_spGetScoreThreshold,
                              SPM_spGetScoreRangesList, SPM_spGetScoreTaskMapping,
                              SPM_spaddResponses, SPM_spSearch, SPM_spSearchCount
 "Workflows"                  SPM_spGetActiveWorkflow, SPM_spUploadWorkFlowLifeCycles,
                              SPM_spGetLifeCycles, SPM_spGetTasks, SPM_spGetScoreTaskMapping,
                              SPM_spaddResponses
 "LifeCycles"                 SPM_spGetLifeCycles, SPM_spUploadWorkFlowLifeCycles,
                              SPM_spGetScoreTaskMapping, SPM_spGetAppLifeCyclesByAppID,
                              SPM_spGetAppLifeCyclesStatusByAppID, SPM_spGetAppTasksByAppID,
                              SPM_spSelectApplicationData, SPM_spSelectApplicationDataByID
 "Tasks"                      SPM_spGetTasks, SPM_spUploadWorkFlowLifeCycles,
                              SPM_spGetScoreTaskMapping, SPM_spCreateScoreTaskMapping,
                              SPM_spUpdateScoreTaskMapping, SPM_spGetAppTasksByAppID,
                              SPM_spaddResponses
 "ScoreRangeTasks"            SPM_spGetScoreTaskMapping, SPM_spCreateScoreTaskMapping,
                              SPM_spUpdateScoreTaskMapping (removes the mapping),
                              SPM_spDeleteScoreRanges (APMError007), SPM_spaddResponses
 "ApplicationTasks"           SPM_spaddResponses (creates them on submit),
                              SPM_spGetAppTasksByAppID, SPM_spGetAppLifeCyclesByAppID,
                              SPM_spGetAppLifeCyclesStatusByAppID,
                              SPM_spUpdateApplicationTaskDates, SPM_spSelectApplicationData,
                              SPM_spSelectApplicationDataByID
*/

-- ---------------------------------------------------------------- people and reference data

CREATE TABLE "Users" (
    "UserID"        uuid         PRIMARY KEY DEFAULT gen_random_uuid(),
    "UserName"      varchar(100) NOT NULL,
    "UserAlias"     varchar(50)  NOT NULL UNIQUE
                    CHECK ("UserAlias" <> '' AND "UserAlias" = lower("UserAlias")
                           AND position('\' IN "UserAlias") = 0),
    "UserEmail"     varchar(200),
    "IsAdmin"       boolean      NOT NULL DEFAULT false,
    "Active"        boolean      NOT NULL DEFAULT true,
    "CreatedBy"     varchar(50)  NOT NULL,
    "CreatedDate"   timestamp    NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"    varchar(50),
    "ModifiedDate"  timestamp
);

-- Contact type 99998b54-da83-4d1a-858c-43a377b86c9e is the system one: the site adds the
-- signed-in user under it on every application save and keeps it out of its dropdowns.
CREATE TABLE "ContactTypes" (
    "ContactTypeID" uuid         PRIMARY KEY DEFAULT gen_random_uuid(),
    "ContactType"   varchar(50)  NOT NULL,
    "Active"        boolean      NOT NULL DEFAULT true,
    "CreatedBy"     varchar(50)  NOT NULL,
    "CreatedDate"   timestamp    NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"    varchar(50),
    "ModifiedDate"  timestamp
);
CREATE UNIQUE INDEX "UX_ContactTypes_ContactType" ON "ContactTypes" (lower("ContactType"));  -- APMError014

-- Application attributes ("properties"); no page adds them, see the seed below.
CREATE TABLE "Attributes" (
    "AttributeID"   uuid         PRIMARY KEY DEFAULT gen_random_uuid(),
    "AttributeName" varchar(50)  NOT NULL,
    "Active"        boolean      NOT NULL DEFAULT true,
    "CreatedBy"     varchar(50)  NOT NULL,
    "CreatedDate"   timestamp    NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"    varchar(50),
    "ModifiedDate"  timestamp
);
CREATE UNIQUE INDEX "UX_Attributes_AttributeName" ON "Attributes" (lower("AttributeName"));

-- A tree: "ParentOrgID" NULL is a top-level organization (the pages send parent 0 for it).
CREATE TABLE "Organizations" (
    "OrgID"         int          GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    "OrgName"       varchar(50)  NOT NULL,
    "ParentOrgID"   int          REFERENCES "Organizations" ("OrgID"),
    "CreatedBy"     varchar(50)  NOT NULL,
    "CreatedDate"   timestamp    NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"    varchar(50),
    "ModifiedDate"  timestamp,
    CHECK ("ParentOrgID" <> "OrgID")
);
CREATE UNIQUE INDEX "UX_Organizations_Name" ON "Organizations" ("ParentOrgID", lower("OrgName"))
    NULLS NOT DISTINCT;                                                                        -- APMError001

-- ---------------------------------------------------------------- applications

CREATE TABLE "Applications" (
    "ApplicationID"       int           GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    "ApplicationName"     varchar(50)   NOT NULL,
    "Version"             varchar(50)   NOT NULL DEFAULT '',
    "Description"         varchar(1000),
    "StartDate"           timestamp     NOT NULL,
    "CompletionDate"      timestamp     NOT NULL,
    "ActualCompletedDate" timestamp,
    "OrgID"               int           NOT NULL REFERENCES "Organizations" ("OrgID"),
    "Active"              boolean       NOT NULL DEFAULT true,
    "CreatedBy"           varchar(50)   NOT NULL,
    "CreatedDate"         timestamp     NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"          varchar(50),
    "ModifiedDate"        timestamp
);
CREATE UNIQUE INDEX "UX_Applications_NameVersion"
    ON "Applications" (lower("ApplicationName"), lower("Version"));                            -- APMError003
CREATE INDEX "IX_Applications_OrgID" ON "Applications" ("OrgID");

CREATE TABLE "ApplicationAttributes" (
    "ApplicationID" int  NOT NULL REFERENCES "Applications" ("ApplicationID") ON DELETE CASCADE,
    "AttributeID"   uuid NOT NULL REFERENCES "Attributes" ("AttributeID"),
    PRIMARY KEY ("ApplicationID", "AttributeID")
);
CREATE INDEX "IX_ApplicationAttributes_AttributeID" ON "ApplicationAttributes" ("AttributeID");

-- People come from the directory, not from "Users", so name and e-mail are kept here.
CREATE TABLE "ApplicationContacts" (
    "ApplicationID" int          NOT NULL REFERENCES "Applications" ("ApplicationID") ON DELETE CASCADE,
    "ContactTypeID" uuid         NOT NULL REFERENCES "ContactTypes" ("ContactTypeID"),
    "ContactAlias"  varchar(50)  NOT NULL,
    "ContactName"   varchar(100),
    "ContactEmail"  varchar(200),
    PRIMARY KEY ("ApplicationID", "ContactTypeID", "ContactAlias")
);
CREATE INDEX "IX_ApplicationContacts_Alias" ON "ApplicationContacts" (lower("ContactAlias"));

-- ---------------------------------------------------------------- risk assessment
-- Two copies with the same shape: the published one that people answer, and the staging one
-- that the admin pages edit; publishing replaces the published rows with the staging rows
-- (ids kept), creating the staging copy does the reverse.

CREATE TABLE "QuestionCategories" (
    "QuestionCategoryID" uuid        PRIMARY KEY DEFAULT gen_random_uuid(),
    "CategoryName"       varchar(50) NOT NULL,
    "CreatedBy"          varchar(50) NOT NULL,
    "CreatedDate"        timestamp   NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"         varchar(50),
    "ModifiedDate"       timestamp
);
CREATE UNIQUE INDEX "UX_QuestionCategories_Name" ON "QuestionCategories" (lower("CategoryName"));

CREATE TABLE "Questions" (
    "QuestionID"         uuid          PRIMARY KEY DEFAULT gen_random_uuid(),
    "QuestionCategoryID" uuid          NOT NULL REFERENCES "QuestionCategories" ("QuestionCategoryID") ON DELETE CASCADE,
    "QuestionText"       varchar(1000) NOT NULL,
    "SequenceOrder"      int           NOT NULL,
    "CreatedBy"          varchar(50)   NOT NULL,
    "CreatedDate"        timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE UNIQUE INDEX "UX_Questions_Text" ON "Questions" ("QuestionCategoryID", lower("QuestionText"));

CREATE TABLE "Answers" (
    "AnswerID"    uuid         PRIMARY KEY DEFAULT gen_random_uuid(),
    "QuestionID"  uuid         NOT NULL REFERENCES "Questions" ("QuestionID") ON DELETE CASCADE,
    "AnswerText"  varchar(500) NOT NULL,
    "AnswerOrder" int          NOT NULL,
    "AnswerWt"    int          NOT NULL DEFAULT 0,
    "CreatedBy"   varchar(50)  NOT NULL,
    "CreatedDate" timestamp    NOT NULL DEFAULT localtimestamp
);
CREATE UNIQUE INDEX "UX_Answers_Text" ON "Answers" ("QuestionID", lower("AnswerText"));

CREATE TABLE "StagingQuestionCategories" (
    "QuestionCategoryID" uuid        PRIMARY KEY DEFAULT gen_random_uuid(),
    "CategoryName"       varchar(50) NOT NULL,
    "CreatedBy"          varchar(50) NOT NULL,
    "CreatedDate"        timestamp   NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"         varchar(50),
    "ModifiedDate"       timestamp
);
CREATE UNIQUE INDEX "UX_StagingQuestionCategories_Name"
    ON "StagingQuestionCategories" (lower("CategoryName"));                                    -- APMError020

CREATE TABLE "StagingQuestions" (
    "QuestionID"         uuid          PRIMARY KEY DEFAULT gen_random_uuid(),
    "QuestionCategoryID" uuid          NOT NULL REFERENCES "StagingQuestionCategories" ("QuestionCategoryID") ON DELETE CASCADE,
    "QuestionText"       varchar(1000) NOT NULL,
    "SequenceOrder"      int           NOT NULL,
    "CreatedBy"          varchar(50)   NOT NULL,
    "CreatedDate"        timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE UNIQUE INDEX "UX_StagingQuestions_Text"
    ON "StagingQuestions" ("QuestionCategoryID", lower("QuestionText"));                       -- APMError018

CREATE TABLE "StagingAnswers" (
    "AnswerID"    uuid         PRIMARY KEY DEFAULT gen_random_uuid(),
    "QuestionID"  uuid         NOT NULL REFERENCES "StagingQuestions" ("QuestionID") ON DELETE CASCADE,
    "AnswerText"  varchar(500) NOT NULL,
    "AnswerOrder" int          NOT NULL,
    "AnswerWt"    int          NOT NULL DEFAULT 0,
    "CreatedBy"   varchar(50)  NOT NULL,
    "CreatedDate" timestamp    NOT NULL DEFAULT localtimestamp
);
CREATE UNIQUE INDEX "UX_StagingAnswers_Text" ON "StagingAnswers" ("QuestionID", lower("AnswerText")); -- APMError019

-- One saved questionnaire per application: the page's AppRisk document as sent
-- (AppRisk/AppInfo, AppRisk/Responses with Category, SortOrder, Question, Answer, RCount,
-- AnswerID), kept as a snapshot because publishing later replaces the published questions.
-- A save overwrites it; "Locked" is set by Submit, after which it is read-only (APMError017).
CREATE TABLE "Responses" (
    "ApplicationID"  int         PRIMARY KEY REFERENCES "Applications" ("ApplicationID") ON DELETE CASCADE,
    "ResponseID"     uuid        NOT NULL UNIQUE,
    "AssessmentData" xml         NOT NULL,
    "Locked"         boolean     NOT NULL DEFAULT false,
    "CreatedBy"      varchar(50) NOT NULL,
    "CreatedDate"    timestamp   NOT NULL DEFAULT localtimestamp
);

-- Written when the responses are submitted: the sum of the chosen answers' "AnswerWt".
CREATE TABLE "ApplicationScores" (
    "ApplicationID" int NOT NULL PRIMARY KEY REFERENCES "Applications" ("ApplicationID") ON DELETE CASCADE,
    "Score"         int NOT NULL
);

-- A range runs from just above the next lower threshold up to its own "ThresholdValue".
CREATE TABLE "ScoreRanges" (
    "ScoreRangeID"   int         GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    "ScoreName"      varchar(50) NOT NULL,
    "ThresholdValue" int         NOT NULL UNIQUE,                                              -- APMError008
    "CreatedBy"      varchar(50) NOT NULL,
    "CreatedDate"    timestamp   NOT NULL DEFAULT localtimestamp,
    "ModifiedBy"     varchar(50),
    "ModifiedDate"   timestamp
);
CREATE UNIQUE INDEX "UX_ScoreRanges_ScoreName" ON "ScoreRanges" (lower("ScoreName"));         -- APMError009

-- ---------------------------------------------------------------- workflow and tasks
-- The workflow page submits a whole new workflow (new ids) each time; the upload makes it the
-- only active one and keeps the old rows, which earlier application tasks still point to.
-- The page's XML sends Status=1 / Active=1 for workflow, lifecycles and tasks: that is
-- "Workflows"."Active" here (lifecycles and tasks are live when their workflow is).

CREATE TABLE "Workflows" (
    "WorkFlowID"   uuid          PRIMARY KEY DEFAULT gen_random_uuid(),
    "WorkFlowName" varchar(100)  NOT NULL,
    "Description"  varchar(1000),
    "Active"       boolean       NOT NULL DEFAULT true,
    "CreatedBy"    varchar(50)   NOT NULL,
    "CreatedDate"  timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE UNIQUE INDEX "UX_Workflows_OneActive" ON "Workflows" ("Active") WHERE "Active";

CREATE TABLE "LifeCycles" (
    "LifeCycleID"   uuid          PRIMARY KEY DEFAULT gen_random_uuid(),
    "WorkFlowID"    uuid          NOT NULL REFERENCES "Workflows" ("WorkFlowID") ON DELETE CASCADE,
    "LifeCycleName" varchar(100)  NOT NULL,
    "Description"   varchar(1000),
    "Order"         int           NOT NULL,
    "CreatedBy"     varchar(50)   NOT NULL,
    "CreatedDate"   timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE INDEX "IX_LifeCycles_WorkFlowID" ON "LifeCycles" ("WorkFlowID");

-- "Order" is the task's position within its lifecycle in the uploaded document.
CREATE TABLE "Tasks" (
    "TaskID"      uuid          PRIMARY KEY DEFAULT gen_random_uuid(),
    "LifeCycleID" uuid          NOT NULL REFERENCES "LifeCycles" ("LifeCycleID") ON DELETE CASCADE,
    "TaskName"    varchar(100)  NOT NULL,
    "Description" varchar(1000),
    "Order"       int           NOT NULL,
    "CreatedBy"   varchar(50)   NOT NULL,
    "CreatedDate" timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE INDEX "IX_Tasks_LifeCycleID" ON "Tasks" ("LifeCycleID");

-- Which tasks an application in a score range must do. A row is an enabled mapping.
CREATE TABLE "ScoreRangeTasks" (
    "ScoreRangeID" int         NOT NULL REFERENCES "ScoreRanges" ("ScoreRangeID"),
    "TaskID"       uuid        NOT NULL REFERENCES "Tasks" ("TaskID") ON DELETE CASCADE,
    "CreatedBy"    varchar(50) NOT NULL,
    "CreatedDate"  timestamp   NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY ("ScoreRangeID", "TaskID")
);
CREATE INDEX "IX_ScoreRangeTasks_TaskID" ON "ScoreRangeTasks" ("TaskID");

-- The tasks an application got when its responses were submitted, with their completion.
CREATE TABLE "ApplicationTasks" (
    "ApplicationTaskID" uuid        PRIMARY KEY DEFAULT gen_random_uuid(),
    "ApplicationID"     int         NOT NULL REFERENCES "Applications" ("ApplicationID") ON DELETE CASCADE,
    "TaskID"            uuid        NOT NULL REFERENCES "Tasks" ("TaskID"),
    "CompletedDate"     timestamp,
    "ModifiedBy"        varchar(50),
    "ModifiedDate"      timestamp,
    UNIQUE ("ApplicationID", "TaskID")
);
CREATE INDEX "IX_ApplicationTasks_TaskID" ON "ApplicationTasks" ("TaskID");

-- ---------------------------------------------------------------- seed
-- The site's first user (signs in as localhost\admin; stored as the bare lower-case alias),
-- the system contact type the application pages hard-code, and the application attributes,
-- which no page can add. Everything else is created through the admin pages.

INSERT INTO "Users" ("UserName", "UserAlias", "UserEmail", "IsAdmin", "Active", "CreatedBy")
VALUES ('Administrator', 'admin', 'admin@localhost', true, true, 'admin');

INSERT INTO "ContactTypes" ("ContactTypeID", "ContactType", "Active", "CreatedBy")
VALUES ('99998b54-da83-4d1a-858c-43a377b86c9e', 'Application Owner', true, 'admin');

INSERT INTO "Attributes" ("AttributeName", "CreatedBy")
VALUES ('Internet Facing', 'admin'),
       ('Stores Personal Data', 'admin'),
       ('Processes Financial Data', 'admin'),
       ('Hosted by a Third Party', 'admin'),
       ('Internal Use Only', 'admin');

-- ---------------------------------------------------------------- users' procedures
-- Called from UsersDL. Aliases arrive as the pages have them: the sign-in name's part after
-- the backslash, lower case (GiveMeAlias); they are matched with lower() all the same.

-- The signed-in alias's user when active (UsersDL.ValidateUser: no row = no access).
CREATE FUNCTION "SPM_spValidateUser"(username varchar)
RETURNS TABLE ("UserID" uuid, "UserName" varchar, "UserAlias" varchar, "UserEmail" varchar,
               "IsAdmin" boolean)
LANGUAGE sql STABLE AS $$
    SELECT u."UserID", u."UserName", u."UserAlias", u."UserEmail", u."IsAdmin"
    FROM "Users" u
    WHERE u."UserAlias" = lower(btrim(username)) AND u."Active";
$$;

-- The admin flag of an alias; an inactive user is no admin. No row for an unknown alias.
CREATE FUNCTION "APM_spGetUserAdmin"(alias varchar)
RETURNS TABLE ("IsAdmin" boolean)
LANGUAGE sql STABLE AS $$
    SELECT u."IsAdmin" AND u."Active"
    FROM "Users" u
    WHERE u."UserAlias" = lower(btrim(alias));
$$;

-- A user's details by alias, active or not (the owner row of an application's contacts).
CREATE FUNCTION "SPM_spGetUserbyUserAlias"(alias varchar)
RETURNS TABLE ("UserID" uuid, "UserName" varchar, "UserAlias" varchar, "UserEmail" varchar,
               "IsAdmin" boolean, "Active" boolean)
LANGUAGE sql STABLE AS $$
    SELECT u."UserID", u."UserName", u."UserAlias", u."UserEmail", u."IsAdmin", u."Active"
    FROM "Users" u
    WHERE u."UserAlias" = lower(btrim(alias));
$$;

-- Users whose name (searchtype 1) or alias (searchtype 2) contains the text, any case;
-- another type matches either. Inactive users are listed too, so they can be re-enabled.
-- "UserGuid" is the list's value, handed back to SPM_spSearchUserByGUID.
CREATE FUNCTION "SPM_spSearchUser"(searchname varchar, searchtype int)
RETURNS TABLE ("UserGuid" uuid, "UserName" varchar, "UserAlias" varchar, "UserEmail" varchar,
               "IsAdmin" boolean, "Active" boolean)
LANGUAGE sql STABLE AS $$
    SELECT u."UserID", u."UserName", u."UserAlias", u."UserEmail", u."IsAdmin", u."Active"
    FROM "Users" u
    WHERE CASE searchtype
            WHEN 1 THEN strpos(lower(u."UserName"), lower(btrim(coalesce(searchname, '')))) > 0
            WHEN 2 THEN strpos(u."UserAlias", lower(btrim(coalesce(searchname, '')))) > 0
            ELSE strpos(lower(u."UserName"), lower(btrim(coalesce(searchname, '')))) > 0
              OR strpos(u."UserAlias", lower(btrim(coalesce(searchname, '')))) > 0
          END
    ORDER BY u."UserName", u."UserAlias";
$$;

-- One user by id, given as text; text that is no id finds nothing.
CREATE FUNCTION "SPM_spSearchUserByGUID"(searchguid varchar)
RETURNS TABLE ("UserGuid" uuid, "UserName" varchar, "UserAlias" varchar, "UserEmail" varchar,
               "IsAdmin" boolean, "Active" boolean)
LANGUAGE sql STABLE AS $$
    SELECT u."UserID", u."UserName", u."UserAlias", u."UserEmail", u."IsAdmin", u."Active"
    FROM "Users" u
    WHERE u."UserID"::text = lower(btrim(searchguid, ' {}'));
$$;

-- Saves a user from the users page: a known userid is updated, a new one inserted. The alias
-- is stored the way the site looks it up (lower case, without a DOMAIN\ prefix). An alias
-- that another user has raises APMError010; an empty name or alias APMError005.
CREATE FUNCTION "SPM_spUpdateUserByUserID"(userid uuid, username varchar, useremail varchar,
                                           useralias varchar, isadmin boolean, active boolean,
                                           modifiedby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_id    uuid    := coalesce(userid, gen_random_uuid());
    v_alias varchar := lower(btrim(coalesce(useralias, '')));
    v_name  varchar := btrim(coalesce(username, ''));
BEGIN
    IF position('\' IN v_alias) > 0 THEN
        v_alias := btrim(split_part(v_alias, '\', 2));
    END IF;
    IF v_alias = '' OR v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF EXISTS (SELECT 1 FROM "Users" u WHERE u."UserAlias" = v_alias AND u."UserID" <> v_id) THEN
        RAISE EXCEPTION 'APMError010';
    END IF;

    UPDATE "Users" u
    SET "UserName" = v_name, "UserAlias" = v_alias, "UserEmail" = nullif(btrim(useremail), ''),
        "IsAdmin" = coalesce(isadmin, false), "Active" = coalesce(active, false),
        "ModifiedBy" = modifiedby, "ModifiedDate" = localtimestamp
    WHERE u."UserID" = v_id;

    IF NOT FOUND THEN
        INSERT INTO "Users" ("UserID", "UserName", "UserAlias", "UserEmail", "IsAdmin", "Active",
                             "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate")
        VALUES (v_id, v_name, v_alias, nullif(btrim(useremail), ''), coalesce(isadmin, false),
                coalesce(active, false), coalesce(modifiedby, ''), localtimestamp, modifiedby,
                localtimestamp);
    END IF;
EXCEPTION
    WHEN unique_violation THEN   -- the same alias saved at the same moment by someone else
        RAISE EXCEPTION 'APMError010';
END;
$$;

-- End of SPM.sql. The remaining procedures are in parts/<area>.sql, loaded after this file.
