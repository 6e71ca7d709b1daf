/*
 SPM database (connection string "SPMSQL"): tables, seed rows, and the procedures, by area.
 Load into an empty database:   psql -v ON_ERROR_STOP=1 -d SPM -f SPM.sql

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

/*
 Admin pages' procedures: contact types (ContactTypesDL), attributes (AttributesDL), score ranges
 (ScoreRangeDL, and SPM_spGetQuestionMaxAnswerWt for the questionnaire pages too) and
 organizations (OrganizationDL, SPM_spGetParentOrgs through dsLoadDataSet).
 A "dir" argument is what the data layer's GiveMeDir makes of a grid's sort expression: 'ASC' or
 'DESC'.
*/

-- ---------------------------------------------------------------- contact types

-- The enabled types (the contact types page, and the application page's dropdowns).
CREATE OR REPLACE FUNCTION "SPM_spGetActiveContactTypes"(dir varchar DEFAULT 'ASC')
RETURNS TABLE ("ContactTypeID" uuid, "ContactType" varchar)
LANGUAGE sql STABLE AS $$
    SELECT c."ContactTypeID", c."ContactType"
    FROM "ContactTypes" c
    WHERE c."Active"
    ORDER BY CASE WHEN upper(dir) = 'DESC' THEN lower(c."ContactType") END DESC,
             lower(c."ContactType");
$$;

CREATE OR REPLACE FUNCTION "SPM_spGetInactiveContactTypes"(dir varchar DEFAULT 'ASC')
RETURNS TABLE ("ContactTypeID" uuid, "ContactType" varchar)
LANGUAGE sql STABLE AS $$
    SELECT c."ContactTypeID", c."ContactType"
    FROM "ContactTypes" c
    WHERE NOT c."Active"
    ORDER BY CASE WHEN upper(dir) = 'DESC' THEN lower(c."ContactType") END DESC,
             lower(c."ContactType");
$$;

-- A new, enabled type. An empty name raises APMError005; a name that exists in any case,
-- enabled or not, APMError014.
CREATE OR REPLACE FUNCTION "SPM_spInsertContactType"(contacttype varchar, createdby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_name varchar := btrim(coalesce(contacttype, ''));
BEGIN
    IF v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    INSERT INTO "ContactTypes" ("ContactType", "Active", "CreatedBy")
    VALUES (v_name, true, coalesce(createdby, ''));
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError014';
END;
$$;

-- Renames a type (the data layer always sends active = true: only enabled types are edited).
-- Errors as for the insert.
CREATE OR REPLACE FUNCTION "SPM_spUpdateContactType"(contacttypeid varchar, contacttype varchar,
                                                     createdby varchar, active boolean DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_name varchar := btrim(coalesce(contacttype, ''));
BEGIN
    IF v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    UPDATE "ContactTypes" c
    SET "ContactType" = v_name, "Active" = coalesce(active, c."Active"),
        "ModifiedBy" = createdby, "ModifiedDate" = localtimestamp
    WHERE c."ContactTypeID"::text = lower(btrim(contacttypeid, ' {}'));
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError014';
END;
$$;

-- Disables (active = false) or enables a type; applications keep their contacts of it.
CREATE OR REPLACE FUNCTION "SPM_spUpdateContactTypeStatus"(contacttypeid varchar, active boolean)
RETURNS void
LANGUAGE sql AS $$
    UPDATE "ContactTypes" c
    SET "Active" = coalesce(active, c."Active"), "ModifiedDate" = localtimestamp
    WHERE c."ContactTypeID"::text = lower(btrim(contacttypeid, ' {}'));
$$;

-- ---------------------------------------------------------------- attributes

-- The enabled (active = true) or disabled attributes; the name comes first, then the id.
CREATE OR REPLACE FUNCTION "SPM_spProperties"(active boolean, dir varchar DEFAULT 'ASC')
RETURNS TABLE ("AttributeName" varchar, "AttributeID" uuid)
LANGUAGE sql STABLE AS $$
    SELECT a."AttributeName", a."AttributeID"
    FROM "Attributes" a
    WHERE a."Active" = coalesce(active, true)
    ORDER BY CASE WHEN upper(dir) = 'DESC' THEN lower(a."AttributeName") END DESC,
             lower(a."AttributeName");
$$;

-- Disables or enables an attribute; applications keep it (the application page asks for it to
-- be removed when it is next saved, APMError030).
CREATE OR REPLACE FUNCTION "SPM_spUpdateAttributesStatus"(attributeid varchar, "user" varchar,
                                                          active boolean)
RETURNS void
LANGUAGE sql AS $$
    UPDATE "Attributes" a
    SET "Active" = coalesce($3, a."Active"), "ModifiedBy" = $2, "ModifiedDate" = localtimestamp
    WHERE a."AttributeID"::text = lower(btrim($1, ' {}'));
$$;

-- ---------------------------------------------------------------- score ranges

-- One page of the ranges for the grid: name, threshold (not read), the range as text
-- ("from - to": from just above the next lower threshold, the lowest from 0) and the id.
-- sortexp is the grid's sort expression ("ScoreName", "ScoreRangeValue DESC", ...); anything
-- else sorts by threshold. startrowindex counts from 0.
CREATE OR REPLACE FUNCTION "SPM_spGetScoreRanges"(sortexp varchar DEFAULT '',
                                                  startrowindex int DEFAULT 0,
                                                  maximumrows int DEFAULT NULL)
RETURNS TABLE ("ScoreName" varchar, "ThresholdValue" int, "ScoreRangeValue" varchar,
               "ScoreRangeID" int)
LANGUAGE sql STABLE AS $$
    WITH r AS (
        SELECT s."ScoreName", s."ThresholdValue", s."ScoreRangeID",
               coalesce(lag(s."ThresholdValue") OVER (ORDER BY s."ThresholdValue") + 1,
                        least(0, s."ThresholdValue")) AS "From"
        FROM "ScoreRanges" s
    ), o AS (
        SELECT lower(split_part(btrim(coalesce(sortexp, '')), ' ', 1)) AS col,
               upper(split_part(btrim(coalesce(sortexp, '')), ' ', 2)) = 'DESC' AS descending
    )
    SELECT r."ScoreName", r."ThresholdValue",
           (r."From" || ' - ' || r."ThresholdValue")::varchar, r."ScoreRangeID"
    FROM r, o
    ORDER BY CASE WHEN o.col = 'scorename' AND NOT o.descending THEN lower(r."ScoreName") END,
             CASE WHEN o.col = 'scorename' AND o.descending THEN lower(r."ScoreName") END DESC,
             CASE WHEN o.descending THEN r."ThresholdValue" END DESC,
             r."ThresholdValue"
    OFFSET greatest(coalesce(startrowindex, 0), 0)
    LIMIT CASE WHEN maximumrows > 0 THEN maximumrows END;
$$;

-- The number of ranges, for the grid's pager (read with ExecuteScalar).
CREATE OR REPLACE FUNCTION "SPM_spGetScoreCount"()
RETURNS TABLE ("ScoreCount" int)
LANGUAGE sql STABLE AS $$
    SELECT count(*)::int FROM "ScoreRanges";
$$;

-- A new range. An empty name raises APMError005, a threshold another range has APMError008,
-- a name another range has (any case) APMError009.
CREATE OR REPLACE FUNCTION "SPM_spInsertScoreRange"(scorename varchar, thvalue int, createdby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_name varchar := btrim(coalesce(scorename, ''));
BEGIN
    IF v_name = '' OR thvalue IS NULL THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF EXISTS (SELECT 1 FROM "ScoreRanges" s WHERE s."ThresholdValue" = thvalue) THEN
        RAISE EXCEPTION 'APMError008';
    END IF;
    IF EXISTS (SELECT 1 FROM "ScoreRanges" s WHERE lower(s."ScoreName") = lower(v_name)) THEN
        RAISE EXCEPTION 'APMError009';
    END IF;
    INSERT INTO "ScoreRanges" ("ScoreName", "ThresholdValue", "CreatedBy")
    VALUES (v_name, thvalue, coalesce(createdby, ''));
EXCEPTION
    WHEN unique_violation THEN   -- the same range added at the same moment by someone else
        RAISE EXCEPTION 'APMError008';
END;
$$;

-- Renames a range (its threshold stays). Errors as for the insert.
CREATE OR REPLACE FUNCTION "SPM_spUpdateScoreRange"(scorename varchar, scoreid int, createdby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_name varchar := btrim(coalesce(scorename, ''));
BEGIN
    IF v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF EXISTS (SELECT 1 FROM "ScoreRanges" s
               WHERE lower(s."ScoreName") = lower(v_name) AND s."ScoreRangeID" <> scoreid) THEN
        RAISE EXCEPTION 'APMError009';
    END IF;
    UPDATE "ScoreRanges" s
    SET "ScoreName" = v_name, "ModifiedBy" = createdby, "ModifiedDate" = localtimestamp
    WHERE s."ScoreRangeID" = scoreid;
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError009';
END;
$$;

-- Deletes the ranges whose ids are listed (comma separated). No id raises APMError006; when any
-- of them has tasks mapped to it, none is deleted and APMError007 is raised.
CREATE OR REPLACE FUNCTION "SPM_spDeleteScoreRanges"(scorerangeid varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_ids int[];
BEGIN
    SELECT array_agg(btrim(x)::int) INTO v_ids
    FROM unnest(string_to_array(coalesce(scorerangeid, ''), ',')) AS x
    WHERE btrim(x) <> '';
    IF v_ids IS NULL THEN
        RAISE EXCEPTION 'APMError006';
    END IF;
    IF EXISTS (SELECT 1 FROM "ScoreRangeTasks" t WHERE t."ScoreRangeID" = ANY (v_ids)) THEN
        RAISE EXCEPTION 'APMError007';
    END IF;
    DELETE FROM "ScoreRanges" s WHERE s."ScoreRangeID" = ANY (v_ids);
END;
$$;

-- Always one row: MaxTotal, the highest score the published questionnaire can give (each
-- question's heaviest answer, summed), and MaxThreshold, the highest range threshold (0 when
-- there is none). MaxTotal > MaxThreshold means some scores fall in no range: the score ranges
-- page then asks for a range at MaxTotal, the assessment page refuses to save or submit.
CREATE OR REPLACE FUNCTION "SPM_spGetQuestionMaxAnswerWt"()
RETURNS TABLE ("MaxTotal" int, "MaxThreshold" int)
LANGUAGE sql STABLE AS $$
    SELECT (SELECT coalesce(sum(m.wt), 0)::int
            FROM (SELECT max(a."AnswerWt") AS wt
                  FROM "Answers" a
                  GROUP BY a."QuestionID") m),
           (SELECT coalesce(max(s."ThresholdValue"), 0)::int FROM "ScoreRanges" s);
$$;

-- ---------------------------------------------------------------- organizations

-- The organizations under parentid (0 or NULL: the top-level ones), with how many child
-- organizations each has (the tree loads those on demand).
CREATE OR REPLACE FUNCTION "APM_spSelectChildOrganizations"(parentid int)
RETURNS TABLE ("OrgID" int, "OrgName" varchar, "ChildCount" int)
LANGUAGE sql STABLE AS $$
    SELECT o."OrgID", o."OrgName",
           (SELECT count(*)::int FROM "Organizations" c WHERE c."ParentOrgID" = o."OrgID")
    FROM "Organizations" o
    WHERE o."ParentOrgID" IS NOT DISTINCT FROM nullif(parentid, 0)
    ORDER BY lower(o."OrgName"), o."OrgID";
$$;

-- One organization, with its parent (0 at the top) and its use: child organizations plus
-- applications. Only an unused one may be deleted. No row for an unknown id.
CREATE OR REPLACE FUNCTION "SPM_spGetOrgByOrgID"(orgid int)
RETURNS TABLE ("OrgID" int, "OrgName" varchar, "ParentOrgID" int, "OrgUseage" int)
LANGUAGE sql STABLE AS $$
    SELECT o."OrgID", o."OrgName", coalesce(o."ParentOrgID", 0),
           (SELECT count(*)::int FROM "Organizations" c WHERE c."ParentOrgID" = o."OrgID")
         + (SELECT count(*)::int FROM "Applications" a WHERE a."OrgID" = o."OrgID")
    FROM "Organizations" o
    WHERE o."OrgID" = orgid;
$$;

-- Every organization that can be picked as a parent, in tree order; "OrgPath" names it with
-- its ancestors ("Top > Middle > It").
CREATE OR REPLACE FUNCTION "SPM_spGetParentOrgs"()
RETURNS TABLE ("OrgID" int, "OrgName" varchar, "OrgPath" varchar)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE t AS (
        SELECT o."OrgID", o."OrgName", o."OrgName"::text AS path,
               ARRAY[lower(o."OrgName")::text, o."OrgID"::text] AS sortkey
        FROM "Organizations" o
        WHERE o."ParentOrgID" IS NULL
        UNION ALL
        SELECT o."OrgID", o."OrgName", t.path || ' > ' || o."OrgName",
               t.sortkey || ARRAY[lower(o."OrgName")::text, o."OrgID"::text]
        FROM "Organizations" o JOIN t ON o."ParentOrgID" = t."OrgID"
    )
    SELECT t."OrgID", t."OrgName", t.path::varchar FROM t ORDER BY t.sortkey;
$$;

-- Saves an organization from the organization page: orgid 0 adds one, another id renames and
-- moves it; parentorgid 0 means the top level. An empty name, a parent that is the organization
-- itself or one below it raise APMError005; a name its new siblings already have (any case)
-- APMError001; moving a top-level organization below another APMError002, and a lower one to
-- the top APMError023.
CREATE OR REPLACE FUNCTION "SPM_spUpdateOrgByOrgID"(orgid int, orgname varchar, parentorgid int,
                                                    modifiedby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_name   varchar := btrim(coalesce(orgname, ''));
    v_parent int     := nullif(parentorgid, 0);
    v_old    "Organizations"%ROWTYPE;
BEGIN
    IF v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;

    IF coalesce(orgid, 0) = 0 THEN
        INSERT INTO "Organizations" ("OrgName", "ParentOrgID", "CreatedBy")
        VALUES (v_name, v_parent, coalesce(modifiedby, ''));
        RETURN;
    END IF;

    SELECT * INTO v_old FROM "Organizations" o WHERE o."OrgID" = orgid;
    IF NOT FOUND THEN
        RETURN;
    END IF;
    IF v_old."ParentOrgID" IS NULL AND v_parent IS NOT NULL THEN
        RAISE EXCEPTION 'APMError002';
    END IF;
    IF v_old."ParentOrgID" IS NOT NULL AND v_parent IS NULL THEN
        RAISE EXCEPTION 'APMError023';
    END IF;
    IF v_parent IS NOT NULL AND EXISTS (
        WITH RECURSIVE below AS (
            SELECT orgid AS id
            UNION ALL
            SELECT c."OrgID" FROM "Organizations" c JOIN below b ON c."ParentOrgID" = b.id
        )
        SELECT 1 FROM below WHERE below.id = v_parent) THEN
        RAISE EXCEPTION 'APMError005';
    END IF;

    UPDATE "Organizations" o
    SET "OrgName" = v_name, "ParentOrgID" = v_parent,
        "ModifiedBy" = modifiedby, "ModifiedDate" = localtimestamp
    WHERE o."OrgID" = orgid;
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError001';
END;
$$;

-- Deletes an organization that nothing uses; one with child organizations or applications
-- (the page offers no delete for it) is kept as it is.
CREATE OR REPLACE FUNCTION "SPM_spDeleteOrgByOrgID"(orgid int)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM "Organizations" o
    WHERE o."OrgID" = orgid
      AND NOT EXISTS (SELECT 1 FROM "Organizations" c WHERE c."ParentOrgID" = o."OrgID")
      AND NOT EXISTS (SELECT 1 FROM "Applications" a WHERE a."OrgID" = o."OrgID");
$$;

/*
 Applications: the data entry and view pages (ApplicationsDL, ContactsDL), the organization
 list they pick from, and the lifecycle status shown on the view (LifeCycleGraphics); the last
 three (SPM_spContactUser, SPM_spGetAppLifeCyclesStatusByAppID, SPM_spValidateScoreExists) also
 serve the questionnaire (Workflow/Default.aspx) and tasks (Workflow/Tasks.aspx) pages.

 The pages send an application's contacts as the XML that ApplicationDataEntry.ParseContactsXML
 writes from a DataSet:
   <ContactList><Contacts><ContactName/><ContactTypeID/><ContactEmail/><ContactAlias/></Contacts>...
 with the signed-in user as the last row under the system contact type
 99998b54-da83-4d1a-858c-43a377b86c9e, the application owner. The owner is kept apart: the
 contact list the pages edit (SPM_spSelectApplicationContacts) leaves it out, the owner's alias
 is SPM_spSelectApplicationDataByID's "ContactAlias", and an update keeps the owner the
 application already has (a copy is a new application, owned by whoever saves it).
 Attributes come as a list of ids, each followed by a comma ("id1,id2,").
*/

-- The contacts in the pages' XML, one row per contact type and alias (any case).
CREATE OR REPLACE FUNCTION "SPM_fnContactsXml"(p_contacts xml)
RETURNS TABLE ("ContactTypeID" varchar, "ContactAlias" varchar, "ContactName" varchar,
               "ContactEmail" varchar)
LANGUAGE sql IMMUTABLE AS $$
    SELECT DISTINCT ON (lower(btrim(x.typeid)), lower(btrim(x.alias)))
           btrim(x.typeid), btrim(x.alias), nullif(btrim(x.name), ''), nullif(btrim(x.email), '')
    FROM XMLTABLE('/ContactList/Contacts' PASSING p_contacts
                  COLUMNS name varchar PATH 'ContactName', typeid varchar PATH 'ContactTypeID',
                          email varchar PATH 'ContactEmail', alias varchar PATH 'ContactAlias') x;
$$;

-- Checks an application's attribute list and contacts XML, then (re)writes them: the
-- attributes and the contacts other than the owner are replaced; the owner row from the XML
-- is added only when the application has no owner yet. Unknown or malformed attribute ids
-- raise APMError004, disabled attributes APMError030, a contact with an unknown contact type or
-- no alias APMError005, with a disabled contact type APMError031, and no contact at all
-- APMError015.
CREATE OR REPLACE FUNCTION "SPM_fnSaveApplicationLists"(p_appid int, p_attribute varchar,
                                                         p_contacts xml)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_owner constant uuid := '99998b54-da83-4d1a-858c-43a377b86c9e';
    v_ids   uuid[];
BEGIN
    BEGIN
        SELECT coalesce(array_agg(DISTINCT btrim(a)::uuid), '{}') INTO v_ids
        FROM unnest(string_to_array(coalesce(p_attribute, ''), ',')) a
        WHERE btrim(a) <> '';
    EXCEPTION WHEN invalid_text_representation THEN
        RAISE EXCEPTION 'APMError004';
    END;
    IF (SELECT count(*) FROM "Attributes" t WHERE t."AttributeID" = ANY (v_ids)) <> cardinality(v_ids) THEN
        RAISE EXCEPTION 'APMError004';
    END IF;
    IF EXISTS (SELECT 1 FROM "Attributes" t WHERE t."AttributeID" = ANY (v_ids) AND NOT t."Active") THEN
        RAISE EXCEPTION 'APMError030';
    END IF;

    IF NOT EXISTS (SELECT 1 FROM "SPM_fnContactsXml"(p_contacts)) THEN
        RAISE EXCEPTION 'APMError015';
    END IF;
    IF EXISTS (SELECT 1 FROM "SPM_fnContactsXml"(p_contacts) c
               WHERE coalesce(c."ContactAlias", '') = ''
                  OR NOT EXISTS (SELECT 1 FROM "ContactTypes" t
                                 WHERE t."ContactTypeID"::text = lower(c."ContactTypeID"))) THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF EXISTS (SELECT 1 FROM "SPM_fnContactsXml"(p_contacts) c
               JOIN "ContactTypes" t ON t."ContactTypeID"::text = lower(c."ContactTypeID")
               WHERE NOT t."Active" AND t."ContactTypeID" <> v_owner) THEN
        RAISE EXCEPTION 'APMError031';
    END IF;

    DELETE FROM "ApplicationAttributes" a WHERE a."ApplicationID" = p_appid;
    INSERT INTO "ApplicationAttributes" ("ApplicationID", "AttributeID")
    SELECT p_appid, i FROM unnest(v_ids) i;

    DELETE FROM "ApplicationContacts" c WHERE c."ApplicationID" = p_appid AND c."ContactTypeID" <> v_owner;
    INSERT INTO "ApplicationContacts" ("ApplicationID", "ContactTypeID", "ContactAlias", "ContactName", "ContactEmail")
    SELECT p_appid, c."ContactTypeID"::uuid, c."ContactAlias", c."ContactName", c."ContactEmail"
    FROM "SPM_fnContactsXml"(p_contacts) c
    WHERE c."ContactTypeID"::uuid <> v_owner
       OR NOT EXISTS (SELECT 1 FROM "ApplicationContacts" o
                      WHERE o."ApplicationID" = p_appid AND o."ContactTypeID" = v_owner);
END;
$$;

-- The checks an insert and an update share: a name (APMError005), a description of at most
-- 1000 characters (APMError012), an all-digit name that is another application's ID
-- (APMError013), dates (APMError005) and an existing organization (APMError005).
CREATE OR REPLACE FUNCTION "SPM_fnCheckApplicationData"(p_appid int, p_name varchar,
                                                         p_description varchar,
                                                         p_start timestamp, p_completion timestamp,
                                                         p_orgid int)
RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF btrim(coalesce(p_name, '')) = '' OR p_start IS NULL OR p_completion IS NULL THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF length(coalesce(p_description, '')) > 1000 THEN
        RAISE EXCEPTION 'APMError012';
    END IF;
    IF btrim(p_name) ~ '^[0-9]{1,9}$' AND EXISTS (SELECT 1 FROM "Applications" a
            WHERE a."ApplicationID" = btrim(p_name)::int AND a."ApplicationID" <> coalesce(p_appid, 0)) THEN
        RAISE EXCEPTION 'APMError013';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM "Organizations" o WHERE o."OrgID" = p_orgid) THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
END;
$$;

-- Adds an application with its attributes and contacts and returns its new ID (the return
-- value). ApplicationsDL.InsertApplication names the organization by orgid, EnterApplication
-- by organizationname. The same name and version (any case) raises APMError003. The
-- description is trimmed too: Mono renders the page's text area with two tabs before its text.
CREATE OR REPLACE FUNCTION "SPM_spInsertApplicationData"(applicationname varchar, version varchar,
                                                          description varchar, startdate timestamp,
                                                          completiondate timestamp, active boolean,
                                                          createdby varchar, attribute varchar,
                                                          contacts xml, orgid int DEFAULT NULL,
                                                          organizationname varchar DEFAULT NULL)
RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE
    v_org int := orgid;
    v_id  int;
BEGIN
    IF v_org IS NULL THEN
        SELECT min(o."OrgID") INTO v_org FROM "Organizations" o
        WHERE lower(o."OrgName") = lower(btrim(organizationname));
    END IF;
    PERFORM "SPM_fnCheckApplicationData"(NULL, applicationname, description, startdate, completiondate, v_org);

    INSERT INTO "Applications" ("ApplicationName", "Version", "Description", "StartDate",
                                "CompletionDate", "OrgID", "Active", "CreatedBy")
    VALUES (btrim(applicationname), btrim(coalesce(version, '')), btrim(description, E' \t\r\n'), startdate,
            completiondate, v_org, coalesce(active, true), coalesce(createdby, ''))
    RETURNING "ApplicationID" INTO v_id;

    PERFORM "SPM_fnSaveApplicationLists"(v_id, attribute, contacts);
    RETURN v_id;
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError003';
END;
$$;

-- Saves an edited application (appnameid is the same ID again); an unknown ID raises
-- APMError011, the same name and version as another application APMError003.
CREATE OR REPLACE FUNCTION "SPM_spUpdateApplicationData"(applicationid int, applicationname varchar,
                                                          version varchar, description varchar,
                                                          startdate timestamp, completiondate timestamp,
                                                          orgid int, active boolean, modifiedby varchar,
                                                          attribute varchar, contacts xml,
                                                          actualcompleteddate timestamp DEFAULT NULL,
                                                          appnameid int DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM "Applications" a WHERE a."ApplicationID" = applicationid) THEN
        RAISE EXCEPTION 'APMError011';
    END IF;
    PERFORM "SPM_fnCheckApplicationData"(applicationid, applicationname, description, startdate, completiondate, orgid);

    UPDATE "Applications" a
    SET "ApplicationName" = btrim(applicationname), "Version" = btrim(coalesce(version, '')),
        "Description" = btrim(description, E' \t\r\n'), "StartDate" = startdate, "CompletionDate" = completiondate,
        "ActualCompletedDate" = actualcompleteddate, "OrgID" = orgid,
        "Active" = coalesce(active, true), "ModifiedBy" = modifiedby, "ModifiedDate" = localtimestamp
    WHERE a."ApplicationID" = applicationid;

    PERFORM "SPM_fnSaveApplicationLists"(applicationid, attribute, contacts);
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError003';
END;
$$;

-- The name of the first lifecycle (in workflow order) in which the application still has an
-- open task; empty when it has none.
CREATE OR REPLACE FUNCTION "SPM_fnApplicationMilestone"(p_appid int)
RETURNS varchar
LANGUAGE sql STABLE AS $$
    SELECT coalesce((SELECT l."LifeCycleName"
                     FROM "ApplicationTasks" at
                     JOIN "Tasks" t ON t."TaskID" = at."TaskID"
                     JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
                     WHERE at."ApplicationID" = p_appid AND at."CompletedDate" IS NULL
                     ORDER BY l."Order", l."LifeCycleName"
                     LIMIT 1), '');
$$;

-- One application by ID for the edit and view pages; "ContactAlias" is its owner. An unknown
-- ID raises APMError011.
CREATE OR REPLACE FUNCTION "SPM_spSelectApplicationDataByID"(applicationid int)
RETURNS TABLE ("ApplicationID" int, "ApplicationName" varchar, "OrganizationID" int,
               "OrgName" varchar, "Version" varchar, "Description" varchar,
               "StartDate" timestamp, "CompletionDate" timestamp,
               "ActualCompletedDate" timestamp, "ContactAlias" varchar, "Milestone" varchar,
               "Active" boolean)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY
    SELECT a."ApplicationID", a."ApplicationName", a."OrgID", o."OrgName", a."Version",
           a."Description", a."StartDate", a."CompletionDate", a."ActualCompletedDate",
           (SELECT c."ContactAlias" FROM "ApplicationContacts" c
            WHERE c."ApplicationID" = a."ApplicationID"
              AND c."ContactTypeID" = '99998b54-da83-4d1a-858c-43a377b86c9e'
            ORDER BY c."ContactAlias" LIMIT 1),
           "SPM_fnApplicationMilestone"(a."ApplicationID"), a."Active"
    FROM "Applications" a
    JOIN "Organizations" o ON o."OrgID" = a."OrgID"
    WHERE a."ApplicationID" = applicationid;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'APMError011';
    END IF;
END;
$$;

-- The quick search of the application pages: the application with the given ID (applicationid
-- not 0), else those whose name contains the text, any case; columns name, ID. Nothing found
-- gives no rows (an empty list).
CREATE OR REPLACE FUNCTION "SPM_spSelectSearchApplicationData"(applicationname varchar,
                                                                applicationid int)
RETURNS TABLE ("ApplicationName" varchar, "ApplicationID" int)
LANGUAGE sql STABLE AS $$
    SELECT a."ApplicationName", a."ApplicationID"
    FROM "Applications" a
    WHERE CASE WHEN coalesce(applicationid, 0) <> 0 THEN a."ApplicationID" = applicationid
               ELSE strpos(lower(a."ApplicationName"), lower(btrim(coalesce(applicationname, '')))) > 0
          END
    ORDER BY lower(a."ApplicationName"), a."ApplicationID";
$$;

-- ApplicationsDL.GetData: for an ID (not 0) that application's record; else a match list
-- (name, ID) of the applications whose name contains the text. Nothing found raises APMError011.
CREATE OR REPLACE FUNCTION "SPM_spSelectApplicationData"(applicationname varchar, applicationid int)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
DECLARE
    c refcursor := 'application';
BEGIN
    IF coalesce(applicationid, 0) <> 0 THEN
        IF NOT EXISTS (SELECT 1 FROM "Applications" a WHERE a."ApplicationID" = applicationid) THEN
            RAISE EXCEPTION 'APMError011';
        END IF;
        OPEN c FOR
            SELECT a."ApplicationName", a."ApplicationID", a."Version", a."Description",
                   a."StartDate", a."CompletionDate", a."ActualCompletedDate",
                   a."OrgID" AS "OrganizationID",
                   "SPM_fnApplicationMilestone"(a."ApplicationID") AS "Milestone", a."Active"
            FROM "Applications" a
            WHERE a."ApplicationID" = applicationid;
    ELSE
        IF NOT EXISTS (SELECT 1 FROM "SPM_spSelectSearchApplicationData"(applicationname, 0)) THEN
            RAISE EXCEPTION 'APMError011';
        END IF;
        OPEN c FOR SELECT * FROM "SPM_spSelectSearchApplicationData"(applicationname, 0);
    END IF;
    RETURN NEXT c;
END;
$$;

-- An application's contacts other than its owner (alias first: ContactsDL reads column 0);
-- "active" is whether the contact type is still enabled.
CREATE OR REPLACE FUNCTION "SPM_spSelectApplicationContacts"(appid int)
RETURNS TABLE ("ContactAlias" varchar, "ContactName" varchar, "ContactEmail" varchar,
               "ContactTypeID" uuid, "ContactTypeName" varchar, "active" boolean)
LANGUAGE sql STABLE AS $$
    SELECT c."ContactAlias", c."ContactName", c."ContactEmail", c."ContactTypeID",
           t."ContactType", t."Active"
    FROM "ApplicationContacts" c
    JOIN "ContactTypes" t ON t."ContactTypeID" = c."ContactTypeID"
    WHERE c."ApplicationID" = appid
      AND c."ContactTypeID" <> '99998b54-da83-4d1a-858c-43a377b86c9e'
    ORDER BY lower(t."ContactType"), lower(c."ContactAlias");
$$;

-- An application's attributes; "active" is whether the attribute is still enabled.
CREATE OR REPLACE FUNCTION "SPM_spSelectApplicationAttribute"(appid int)
RETURNS TABLE ("AttributeID" uuid, "attributeName" varchar, "active" boolean)
LANGUAGE sql STABLE AS $$
    SELECT t."AttributeID", t."AttributeName", t."Active"
    FROM "ApplicationAttributes" a
    JOIN "Attributes" t ON t."AttributeID" = a."AttributeID"
    WHERE a."ApplicationID" = appid
    ORDER BY lower(t."AttributeName");
$$;

-- Every organization for the application's dropdown, each named with its parents
-- ("Parent > Child"), in that order.
CREATE OR REPLACE FUNCTION "SPM_spGetFlatOrgList"()
RETURNS TABLE ("OrgID" int, "OrgName" varchar)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE tree AS (
        SELECT o."OrgID", o."OrgName"::text AS path
        FROM "Organizations" o WHERE o."ParentOrgID" IS NULL
        UNION ALL
        SELECT o."OrgID", tree.path || ' > ' || o."OrgName"
        FROM "Organizations" o JOIN tree ON o."ParentOrgID" = tree."OrgID"
    )
    SELECT tree."OrgID", tree.path::varchar FROM tree ORDER BY lower(tree.path);
$$;

-- How many of the application's contacts (the owner included) have the alias: 0 means the
-- user may not update it when updates are restricted to contacts. Always one row.
CREATE OR REPLACE FUNCTION "SPM_spContactUser"(appid int, username varchar)
RETURNS TABLE ("ContactCount" int)
LANGUAGE sql STABLE AS $$
    SELECT count(*)::int
    FROM "ApplicationContacts" c
    WHERE c."ApplicationID" = appid AND lower(c."ContactAlias") = lower(btrim(username));
$$;

-- The lifecycles in which the application has tasks, in workflow order, each "red" while one
-- of its tasks is open and "green" once all are completed.
CREATE OR REPLACE FUNCTION "SPM_spGetAppLifeCyclesStatusByAppID"(appid int)
RETURNS TABLE ("LifeCycleID" uuid, "LifeCycleName" varchar, "Order" int, "status" varchar)
LANGUAGE sql STABLE AS $$
    SELECT l."LifeCycleID", l."LifeCycleName", l."Order",
           (CASE WHEN bool_or(at."CompletedDate" IS NULL) THEN 'red' ELSE 'green' END)::varchar
    FROM "ApplicationTasks" at
    JOIN "Tasks" t ON t."TaskID" = at."TaskID"
    JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
    WHERE at."ApplicationID" = appid
    GROUP BY l."LifeCycleID", l."LifeCycleName", l."Order"
    ORDER BY l."Order", l."LifeCycleName";
$$;

-- The application's submitted score; no row while its responses have not been submitted.
CREATE OR REPLACE FUNCTION "SPM_spValidateScoreExists"(appid int)
RETURNS TABLE ("Score" int)
LANGUAGE sql STABLE AS $$
    SELECT s."Score" FROM "ApplicationScores" s WHERE s."ApplicationID" = appid;
$$;

/*
 Assessment categories, questions and answers: the staging copy that the admin pages
 Admin/Risk/Categories.aspx and Questions.aspx edit (CategoryDL and the Questions page), the
 published copy that the questionnaire (Workflow/Default.aspx) reads, and the steps between them.
 Staging and published read procedures give the same columns, so the questionnaire page can
 preview either (Action=2 staging, otherwise published).
*/

-- ---------------------------------------------------------------- published (questionnaire)

CREATE OR REPLACE FUNCTION "SPM_spgetCategory"()
RETURNS TABLE ("QuestionCategoryID" uuid, "CategoryName" varchar)
LANGUAGE sql STABLE AS $$
    SELECT c."QuestionCategoryID", c."CategoryName"
    FROM "QuestionCategories" c
    ORDER BY lower(c."CategoryName");
$$;

CREATE OR REPLACE FUNCTION "SPM_spgetQuestions"()
RETURNS TABLE ("QuestionID" uuid, "QuestionCategoryID" uuid, "QuestionText" varchar,
               "SequenceOrder" int)
LANGUAGE sql STABLE AS $$
    SELECT q."QuestionID", q."QuestionCategoryID", q."QuestionText", q."SequenceOrder"
    FROM "Questions" q
    ORDER BY q."QuestionCategoryID", q."SequenceOrder", lower(q."QuestionText");
$$;

CREATE OR REPLACE FUNCTION "SPM_spgetAnswers"()
RETURNS TABLE ("AnswerID" uuid, "QuestionID" uuid, "AnswerText" varchar, "AnswerOrder" int,
               "AnswerWt" int)
LANGUAGE sql STABLE AS $$
    SELECT a."AnswerID", a."QuestionID", a."AnswerText", a."AnswerOrder", a."AnswerWt"
    FROM "Answers" a
    ORDER BY a."QuestionID", a."AnswerOrder", lower(a."AnswerText");
$$;

-- ---------------------------------------------------------------- staging (admin pages)

CREATE OR REPLACE FUNCTION "APM_spgetStagingCategory"()
RETURNS TABLE ("QuestionCategoryID" uuid, "CategoryName" varchar)
LANGUAGE sql STABLE AS $$
    SELECT c."QuestionCategoryID", c."CategoryName"
    FROM "StagingQuestionCategories" c
    ORDER BY lower(c."CategoryName");
$$;

-- The categories grid: id and name (read by position), by name in the direction given
-- (CategoryDL sends ASC or DESC).
CREATE OR REPLACE FUNCTION "APM_spgetStagingCategoryWSort"(dir varchar DEFAULT 'ASC')
RETURNS TABLE ("QuestionCategoryID" uuid, "CategoryName" varchar)
LANGUAGE sql STABLE AS $$
    SELECT c."QuestionCategoryID", c."CategoryName"
    FROM "StagingQuestionCategories" c
    ORDER BY CASE WHEN upper(btrim(dir)) = 'DESC' THEN lower(c."CategoryName") END DESC,
             lower(c."CategoryName");
$$;

CREATE OR REPLACE FUNCTION "APM_spgetStagingQuestions"()
RETURNS TABLE ("QuestionID" uuid, "QuestionCategoryID" uuid, "QuestionText" varchar,
               "SequenceOrder" int)
LANGUAGE sql STABLE AS $$
    SELECT q."QuestionID", q."QuestionCategoryID", q."QuestionText", q."SequenceOrder"
    FROM "StagingQuestions" q
    ORDER BY q."QuestionCategoryID", q."SequenceOrder", lower(q."QuestionText");
$$;

CREATE OR REPLACE FUNCTION "APM_spgetStagingAnswers"()
RETURNS TABLE ("AnswerID" uuid, "QuestionID" uuid, "AnswerText" varchar, "AnswerOrder" int,
               "AnswerWt" int)
LANGUAGE sql STABLE AS $$
    SELECT a."AnswerID", a."QuestionID", a."AnswerText", a."AnswerOrder", a."AnswerWt"
    FROM "StagingAnswers" a
    ORDER BY a."QuestionID", a."AnswerOrder", lower(a."AnswerText");
$$;

-- Renames the staging category with that id, or adds it when there is none (the page adds
-- with a new id). A blank name raises APMError005, a name another category has APMError020.
CREATE OR REPLACE FUNCTION "SPM_spUpdateCategories"(questioncategoryid varchar,
                                                    categoryname varchar, createdby varchar)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_id   uuid    := btrim(questioncategoryid, ' {}')::uuid;
    v_name varchar := btrim(coalesce(categoryname, ''));
BEGIN
    IF v_name = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    UPDATE "StagingQuestionCategories" c
    SET "CategoryName" = v_name, "ModifiedBy" = createdby, "ModifiedDate" = localtimestamp
    WHERE c."QuestionCategoryID" = v_id;
    IF NOT FOUND THEN
        INSERT INTO "StagingQuestionCategories" ("QuestionCategoryID", "CategoryName", "CreatedBy")
        VALUES (v_id, v_name, coalesce(createdby, ''));
    END IF;
EXCEPTION
    WHEN unique_violation THEN
        RAISE EXCEPTION 'APMError020';
END;
$$;

-- Deletes a staging category with its questions and answers.
CREATE OR REPLACE FUNCTION "SPM_spDeleteCategories"(questioncategoryid varchar)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM "StagingQuestionCategories" c
    WHERE c."QuestionCategoryID" = btrim(questioncategoryid, ' {}')::uuid;
$$;

-- Replaces one staging category's questions and answers with the Questions page's two
-- documents, as DataSet.WriteXml writes them:
--   <SPMQuestions><Questions><QuestionID/><QuestionName/><QuestionText/><QuestionCategoryID/>
--     <QuestionType/><Weight/><SequenceOrder/><CreatedDate/><CreatedBy/></Questions>...</SPMQuestions>
--   <SPMAnswers><Answers><QuestionID/><AnswerID/><AnswerName/><AnswerText/><AnswerOrder/>
--     <AnswerWt/><CreatedBy/><CreatedDate/></Answers>...</SPMAnswers>
-- (a column whose value is null has no element). Ids are kept. Answers whose question is not
-- among the questions (the page collects them under a question left without text) are
-- dropped. A question text twice in the category raises APMError018, an answer text twice
-- for a question APMError019.
CREATE OR REPLACE FUNCTION "SPM_spUploadAdminQuestionnaire"(questioncategoryid uuid,
                                                            xmlansdocument xml,
                                                            xmlquestdocument xml)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_index text;
BEGIN
    DELETE FROM "StagingQuestions" q WHERE q."QuestionCategoryID" = questioncategoryid;

    INSERT INTO "StagingQuestions" ("QuestionID", "QuestionCategoryID", "QuestionText",
                                    "SequenceOrder", "CreatedBy")
    SELECT x.qid::uuid, questioncategoryid, btrim(x.qtext), coalesce(x.seq, 0),
           coalesce(x.createdby, '')
    FROM XMLTABLE('/SPMQuestions/Questions' PASSING xmlquestdocument
                  COLUMNS qid       text PATH 'QuestionID',
                          qtext     text PATH 'QuestionText',
                          seq       int  PATH 'SequenceOrder',
                          createdby text PATH 'CreatedBy') x
    WHERE btrim(coalesce(x.qtext, '')) <> '';

    INSERT INTO "StagingAnswers" ("AnswerID", "QuestionID", "AnswerText", "AnswerOrder",
                                  "AnswerWt", "CreatedBy")
    SELECT x.aid::uuid, q."QuestionID", btrim(x.atext), coalesce(x.ord, 0), coalesce(x.wt, 0),
           coalesce(x.createdby, '')
    FROM XMLTABLE('/SPMAnswers/Answers' PASSING xmlansdocument
                  COLUMNS qid       text PATH 'QuestionID',
                          aid       text PATH 'AnswerID',
                          atext     text PATH 'AnswerText',
                          ord       int  PATH 'AnswerOrder',
                          wt        int  PATH 'AnswerWt',
                          createdby text PATH 'CreatedBy') x
    JOIN "StagingQuestions" q ON q."QuestionID" = x.qid::uuid
                             AND q."QuestionCategoryID" = questioncategoryid
    WHERE btrim(coalesce(x.atext, '')) <> '';
EXCEPTION
    WHEN unique_violation THEN
        GET STACKED DIAGNOSTICS v_index = CONSTRAINT_NAME;
        IF v_index = 'UX_StagingAnswers_Text' THEN
            RAISE EXCEPTION 'APMError019';
        END IF;
        RAISE EXCEPTION 'APMError018';
END;
$$;

-- ---------------------------------------------------------------- staging <-> published

-- 0 when the staging assessment holds the same categories, questions and answers as the
-- published one (nothing to publish), else 1.
CREATE OR REPLACE FUNCTION "SPM_spAssessmentPublished"()
RETURNS TABLE ("Published" int)
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN EXISTS (
        (SELECT "QuestionCategoryID", "CategoryName" FROM "StagingQuestionCategories"
         EXCEPT SELECT "QuestionCategoryID", "CategoryName" FROM "QuestionCategories")
        UNION ALL
        (SELECT "QuestionCategoryID", "CategoryName" FROM "QuestionCategories"
         EXCEPT SELECT "QuestionCategoryID", "CategoryName" FROM "StagingQuestionCategories"))
      OR EXISTS (
        (SELECT "QuestionID", "QuestionCategoryID", "QuestionText", "SequenceOrder" FROM "StagingQuestions"
         EXCEPT SELECT "QuestionID", "QuestionCategoryID", "QuestionText", "SequenceOrder" FROM "Questions")
        UNION ALL
        (SELECT "QuestionID", "QuestionCategoryID", "QuestionText", "SequenceOrder" FROM "Questions"
         EXCEPT SELECT "QuestionID", "QuestionCategoryID", "QuestionText", "SequenceOrder" FROM "StagingQuestions"))
      OR EXISTS (
        (SELECT "AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt" FROM "StagingAnswers"
         EXCEPT SELECT "AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt" FROM "Answers")
        UNION ALL
        (SELECT "AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt" FROM "Answers"
         EXCEPT SELECT "AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt" FROM "StagingAnswers"))
    THEN 1 ELSE 0 END;
$$;

-- 0 when the staging assessment can be published: every category has a question; else 1.
CREATE OR REPLACE FUNCTION "SPM_spAssessmentPublishable"()
RETURNS TABLE ("Publishable" int)
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM "StagingQuestionCategories" c
                                 WHERE NOT EXISTS (SELECT 1 FROM "StagingQuestions" q
                                                   WHERE q."QuestionCategoryID" = c."QuestionCategoryID"))
           THEN 0 ELSE 1 END;
$$;

-- Makes the staging assessment the published one (ids kept). The page offers it only when
-- SPM_spAssessmentPublishable says so. Saved responses are snapshots and keep their text.
CREATE OR REPLACE FUNCTION "APM_spPublishStagingAssessment"()
RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    LOCK TABLE "QuestionCategories", "Questions", "Answers" IN EXCLUSIVE MODE;
    DELETE FROM "QuestionCategories";
    INSERT INTO "QuestionCategories" ("QuestionCategoryID", "CategoryName", "CreatedBy",
                                      "CreatedDate", "ModifiedBy", "ModifiedDate")
    SELECT "QuestionCategoryID", "CategoryName", "CreatedBy", "CreatedDate", "ModifiedBy",
           "ModifiedDate"
    FROM "StagingQuestionCategories";
    INSERT INTO "Questions" ("QuestionID", "QuestionCategoryID", "QuestionText",
                             "SequenceOrder", "CreatedBy", "CreatedDate")
    SELECT q."QuestionID", q."QuestionCategoryID", q."QuestionText", q."SequenceOrder",
           q."CreatedBy", q."CreatedDate"
    FROM "StagingQuestions" q
    WHERE q."QuestionCategoryID" IN (SELECT "QuestionCategoryID" FROM "QuestionCategories");
    INSERT INTO "Answers" ("AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt",
                           "CreatedBy", "CreatedDate")
    SELECT a."AnswerID", a."QuestionID", a."AnswerText", a."AnswerOrder", a."AnswerWt",
           a."CreatedBy", a."CreatedDate"
    FROM "StagingAnswers" a
    WHERE a."QuestionID" IN (SELECT "QuestionID" FROM "Questions");
END;
$$;

-- Makes the staging assessment a copy of the published one again (ids kept), dropping the
-- unpublished changes.
CREATE OR REPLACE FUNCTION "APM_spCreateStagingAssessment"()
RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    LOCK TABLE "StagingQuestionCategories", "StagingQuestions", "StagingAnswers" IN EXCLUSIVE MODE;
    DELETE FROM "StagingQuestionCategories";
    INSERT INTO "StagingQuestionCategories" ("QuestionCategoryID", "CategoryName", "CreatedBy",
                                             "CreatedDate", "ModifiedBy", "ModifiedDate")
    SELECT "QuestionCategoryID", "CategoryName", "CreatedBy", "CreatedDate", "ModifiedBy",
           "ModifiedDate"
    FROM "QuestionCategories";
    INSERT INTO "StagingQuestions" ("QuestionID", "QuestionCategoryID", "QuestionText",
                                    "SequenceOrder", "CreatedBy", "CreatedDate")
    SELECT "QuestionID", "QuestionCategoryID", "QuestionText", "SequenceOrder", "CreatedBy",
           "CreatedDate"
    FROM "Questions";
    INSERT INTO "StagingAnswers" ("AnswerID", "QuestionID", "AnswerText", "AnswerOrder",
                                  "AnswerWt", "CreatedBy", "CreatedDate")
    SELECT "AnswerID", "QuestionID", "AnswerText", "AnswerOrder", "AnswerWt", "CreatedBy",
           "CreatedDate"
    FROM "Answers";
END;
$$;

/*
 Risk assessment questionnaire (Workflow/Default.aspx) and lifecycle tasks (Workflow/Tasks.aspx),
 through EVMETIAAssessmentDL.

 The questionnaire page sends its answers as the AppRisk document that DataSet.WriteXml writes:
   <AppRisk><AppInfo><AppID/><CreatedBy/><CreatedDate/></AppInfo>
            <Responses><Category/><SortOrder/><Question/><Answer/><RCount/><AnswerID/></Responses>...
 (AnswerID is the published answer's id as text). "Responses" keeps it as sent; the completed
 assessment is shown again from it. The tasks page sends completion dates as
   <SPMApplicationTaskTracking><Dates><ApplicationTaskID/><ModifiedBy/><ModifiedDate/>
        <CompletedDate/></Dates>...
 with dates as "2014-05-01" or "2014-05-01T00:00:00+02:00" (the offset is dropped).
*/

-- An application's name and version with its saved questionnaire ("AssesmentData", '' when
-- none) and whether that was submitted. No row for an unknown application.
CREATE OR REPLACE FUNCTION "SPM_spgetAppInfoByID"(appid int)
RETURNS TABLE ("ApplicationID" int, "ApplicationName" varchar, "Version" varchar,
               "Locked" boolean, "AssesmentData" text)
LANGUAGE sql STABLE AS $$
    SELECT a."ApplicationID", a."ApplicationName", a."Version", coalesce(r."Locked", false),
           coalesce(r."AssessmentData"::text, '')
    FROM "Applications" a
    LEFT JOIN "Responses" r ON r."ApplicationID" = a."ApplicationID"
    WHERE a."ApplicationID" = appid;
$$;

-- Saves (locked = false) or submits (locked = true) an application's answers. A submitted
-- questionnaire can no longer be changed (APMError017). Submitting scores the application: the
-- sum of the chosen published answers' "AnswerWt"; the application then gets the tasks of the
-- active workflow that are mapped to its score range (the lowest threshold >= the score).
-- An unknown application raises APMError011.
CREATE OR REPLACE FUNCTION "SPM_spaddResponses"(id uuid, assessmentdata xml, appid int,
                                                locked boolean, createdby varchar,
                                                createddate timestamp DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_locked boolean;
    v_score  int;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM "Applications" a WHERE a."ApplicationID" = appid) THEN
        RAISE EXCEPTION 'APMError011';
    END IF;
    IF assessmentdata IS NULL THEN
        RAISE EXCEPTION 'APMError005';
    END IF;

    SELECT r."Locked" INTO v_locked FROM "Responses" r WHERE r."ApplicationID" = appid FOR UPDATE;
    IF v_locked OR EXISTS (SELECT 1 FROM "ApplicationScores" s WHERE s."ApplicationID" = appid) THEN
        RAISE EXCEPTION 'APMError017';
    END IF;

    INSERT INTO "Responses" ("ApplicationID", "ResponseID", "AssessmentData", "Locked",
                             "CreatedBy", "CreatedDate")
    VALUES (appid, coalesce(id, gen_random_uuid()), assessmentdata, coalesce(locked, false),
            coalesce(createdby, ''), coalesce(createddate, localtimestamp))
    ON CONFLICT ("ApplicationID") DO UPDATE
    SET "ResponseID" = EXCLUDED."ResponseID", "AssessmentData" = EXCLUDED."AssessmentData",
        "Locked" = EXCLUDED."Locked", "CreatedBy" = EXCLUDED."CreatedBy",
        "CreatedDate" = EXCLUDED."CreatedDate";

    IF NOT coalesce(locked, false) THEN
        RETURN;
    END IF;

    SELECT coalesce(sum(a."AnswerWt"), 0)::int INTO v_score
    FROM XMLTABLE('/AppRisk/Responses' PASSING assessmentdata
                  COLUMNS aid text PATH 'AnswerID') x
    JOIN "Answers" a ON a."AnswerID"::text = lower(btrim(x.aid, ' {}'));

    INSERT INTO "ApplicationScores" ("ApplicationID", "Score") VALUES (appid, v_score);

    INSERT INTO "ApplicationTasks" ("ApplicationID", "TaskID")
    SELECT appid, m."TaskID"
    FROM "ScoreRangeTasks" m
    JOIN "Tasks" t ON t."TaskID" = m."TaskID"
    JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
    JOIN "Workflows" w ON w."WorkFlowID" = l."WorkFlowID"
    WHERE w."Active"
      AND m."ScoreRangeID" = (SELECT s."ScoreRangeID" FROM "ScoreRanges" s
                              WHERE s."ThresholdValue" >= v_score
                              ORDER BY s."ThresholdValue" LIMIT 1)
    ON CONFLICT DO NOTHING;
END;
$$;

-- The categories of an application's saved questionnaire, in the order they were answered.
CREATE OR REPLACE FUNCTION "SPM_spGetAssesmentCategories"(appid int)
RETURNS TABLE ("Category" varchar)
LANGUAGE sql STABLE AS $$
    SELECT x."Category"
    FROM "Responses" r,
         XMLTABLE('/AppRisk/Responses' PASSING r."AssessmentData"
                  COLUMNS ord FOR ORDINALITY, "Category" varchar PATH 'Category') x
    WHERE r."ApplicationID" = appid
    GROUP BY x."Category"
    ORDER BY min(x.ord);
$$;

-- An application's saved questions with the answers chosen, in the order they were answered.
CREATE OR REPLACE FUNCTION "SPM_spGetAssesmentQuestions"(appid int)
RETURNS TABLE ("Category" varchar, "SortOrder" int, "Question" varchar, "Answer" varchar)
LANGUAGE sql STABLE AS $$
    SELECT x."Category", x."SortOrder", x."Question", x."Answer"
    FROM "Responses" r,
         XMLTABLE('/AppRisk/Responses' PASSING r."AssessmentData"
                  COLUMNS ord FOR ORDINALITY, "Category" varchar PATH 'Category',
                          "SortOrder" int PATH 'SortOrder', "Question" varchar PATH 'Question',
                          "Answer" varchar PATH 'Answer') x
    WHERE r."ApplicationID" = appid
    ORDER BY x.ord;
$$;

-- The lifecycles that hold an application's tasks, in their order.
CREATE OR REPLACE FUNCTION "SPM_spGetAppLifeCyclesByAppID"(appid int)
RETURNS TABLE ("LifeCycleID" uuid, "LifeCycleName" varchar, "Description" varchar, "Order" int)
LANGUAGE sql STABLE AS $$
    SELECT l."LifeCycleID", l."LifeCycleName", l."Description", l."Order"
    FROM "LifeCycles" l
    WHERE EXISTS (SELECT 1 FROM "ApplicationTasks" at
                  JOIN "Tasks" t ON t."TaskID" = at."TaskID"
                  WHERE at."ApplicationID" = appid AND t."LifeCycleID" = l."LifeCycleID")
    ORDER BY l."Order", l."LifeCycleName";
$$;

-- An application's tasks with their completion dates (NULL = pending), in lifecycle order,
-- then task order.
CREATE OR REPLACE FUNCTION "SPM_spGetAppTasksByAppID"(appid int)
RETURNS TABLE ("ApplicationTaskID" uuid, "TaskID" uuid, "LifeCycleID" uuid, "TaskName" varchar,
               "Description" varchar, "Order" int, "CompletedDate" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT at."ApplicationTaskID", t."TaskID", t."LifeCycleID", t."TaskName", t."Description",
           t."Order", at."CompletedDate"
    FROM "ApplicationTasks" at
    JOIN "Tasks" t ON t."TaskID" = at."TaskID"
    JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
    WHERE at."ApplicationID" = appid
    ORDER BY l."Order", l."LifeCycleName", t."Order";
$$;

-- Sets the completion dates the tasks page sends for that application's tasks; tasks not in
-- the document keep theirs.
CREATE OR REPLACE FUNCTION "SPM_spUpdateApplicationTaskDates"(xmldocument xml, appid int,
                                                              alias varchar)
RETURNS void
LANGUAGE sql AS $$
    UPDATE "ApplicationTasks" at
    SET "CompletedDate" = regexp_replace(btrim(x.completed), '(Z|[+-][0-9]{2}:[0-9]{2})$', '')::timestamp,
        "ModifiedBy" = alias, "ModifiedDate" = localtimestamp
    FROM XMLTABLE('/SPMApplicationTaskTracking/Dates' PASSING xmldocument
                  COLUMNS id text PATH 'ApplicationTaskID', completed text PATH 'CompletedDate') x
    WHERE at."ApplicationID" = appid
      AND at."ApplicationTaskID"::text = lower(btrim(x.id, ' {}'))
      AND btrim(coalesce(x.completed, '')) <> '';
$$;

/*
 The advanced application search (Application/Search.aspx with Controls/SPMSearch.ascx, through
 SearchBL -> SearchDL) and the assessment report (SearchBL.GetAssesmentReport).

 The filters arrive as the control sends them; NULL (or a missing argument) is no filter:
 - attributefilter: the selected attribute ids, each followed by a comma ("id1,id2,"); an
   application must have every one of them.
 - appname: part of the application name, any case.
 - scorethresholdid: a score range (SPM_spGetScoreThreshold): applications whose score lies in
   that range, i.e. above the next lower "ThresholdValue" up to its own; the highest range is
   listed first as "(or greater)" and also takes the scores above it. Unscored applications
   never match a range.
 - orgid: an organization (SPM_spGetFlatOrgListAll): its applications and those of the
   organizations below it.
*/

-- The applications matching the filters, with the values the result grid shows (typed, so
-- SPM_spSearch can sort by them). Shared by SPM_spSearch and SPM_spSearchCount so the count
-- always agrees with the rows.
CREATE OR REPLACE FUNCTION "SPM_fnSearchApplications"(attributefilter varchar, appname varchar,
                                                     scorethresholdid int, orgid int)
RETURNS TABLE ("AppName" varchar, "StartDate" timestamp, "Score" int, "AppVersion" varchar,
               "AppID" int, "AppRisk" varchar, "OrgName" varchar)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE
    attrs AS (
        SELECT DISTINCT lower(btrim(a)) AS id
        FROM unnest(string_to_array(attributefilter, ',')) a
        WHERE btrim(a) <> ''
    ),
    orgs AS (
        SELECT o."OrgID" FROM "Organizations" o WHERE o."OrgID" = orgid
        UNION
        SELECT c."OrgID" FROM "Organizations" c JOIN orgs p ON c."ParentOrgID" = p."OrgID"
    ),
    band AS (
        SELECT (SELECT max(l."ThresholdValue") FROM "ScoreRanges" l
                WHERE l."ThresholdValue" < r."ThresholdValue") AS above,
               CASE WHEN r."ThresholdValue" < (SELECT max(h."ThresholdValue") FROM "ScoreRanges" h)
                    THEN r."ThresholdValue" END AS upto
        FROM "ScoreRanges" r
        WHERE r."ScoreRangeID" = scorethresholdid
    )
    SELECT a."ApplicationName", a."StartDate", s."Score", a."Version", a."ApplicationID",
           (SELECT r."ScoreName" FROM "ScoreRanges" r WHERE r."ThresholdValue" >= s."Score"
            ORDER BY r."ThresholdValue" LIMIT 1),
           o."OrgName"
    FROM "Applications" a
    JOIN "Organizations" o ON o."OrgID" = a."OrgID"
    LEFT JOIN "ApplicationScores" s ON s."ApplicationID" = a."ApplicationID"
    WHERE (appname IS NULL OR strpos(lower(a."ApplicationName"), lower(btrim(appname))) > 0)
      AND (orgid IS NULL OR a."OrgID" IN (SELECT "OrgID" FROM orgs))
      AND (scorethresholdid IS NULL OR EXISTS (
              SELECT 1 FROM band b
              WHERE s."Score" > coalesce(b.above, s."Score" - 1)
                AND s."Score" <= coalesce(b.upto, s."Score")))
      AND (SELECT count(*) FROM attrs) = (
              SELECT count(*) FROM "ApplicationAttributes" aa
              WHERE aa."ApplicationID" = a."ApplicationID"
                AND aa."AttributeID"::text IN (SELECT id FROM attrs));
$$;

-- One page of the search (SearchDL.GetAppSearchList). sortexp is the grid's sort: a result
-- column, optionally followed by DESC ("AppName", "Score DESC"); other text sorts by name.
-- "StartDate" goes out as SQL Server's default date text ("Jan  5 2008 12:00AM"), which the
-- grid trims to the date at midnight.
CREATE OR REPLACE FUNCTION "SPM_spSearch"(attributefilter varchar DEFAULT NULL,
                                         appname varchar DEFAULT NULL,
                                         scorethresholdid int DEFAULT NULL,
                                         orgid int DEFAULT NULL,
                                         sortexp varchar DEFAULT NULL,
                                         startrowindex int DEFAULT 0,
                                         maximumrows int DEFAULT NULL)
RETURNS TABLE ("AppName" varchar, "StartDate" varchar, "Score" int, "AppVersion" varchar,
               "AppID" int, "AppRisk" varchar, "OrgName" varchar)
LANGUAGE plpgsql STABLE AS $$
DECLARE
    v_parts text[] := regexp_split_to_array(btrim(coalesce(sortexp, '')), '\s+');
    v_col   text;
    -- NULLs (unscored, no range) sort low, as SQL Server sorts them.
    v_dir   text := CASE WHEN upper(coalesce(v_parts[2], '')) = 'DESC' THEN 'DESC NULLS LAST'
                         ELSE 'ASC NULLS FIRST' END;
BEGIN
    SELECT c INTO v_col
    FROM unnest(ARRAY['AppName', 'StartDate', 'Score', 'AppVersion', 'AppID', 'AppRisk',
                      'OrgName']) c
    WHERE lower(c) = lower(v_parts[1]);

    RETURN QUERY EXECUTE format(
        'SELECT m."AppName",
                (to_char(m."StartDate", ''Mon '') || lpad(to_char(m."StartDate", ''FMDD''), 2)
                 || to_char(m."StartDate", '' YYYY '') || lpad(to_char(m."StartDate", ''FMHH12''), 2)
                 || to_char(m."StartDate", '':MIAM''))::varchar,
                m."Score", m."AppVersion", m."AppID", m."AppRisk", m."OrgName"
         FROM "SPM_fnSearchApplications"($1, $2, $3, $4) m
         ORDER BY %I %s, m."AppID"
         OFFSET $5 LIMIT $6',
        coalesce(v_col, 'AppName'), v_dir)
    USING attributefilter, appname, scorethresholdid, orgid, greatest(coalesce(startrowindex, 0), 0),
          CASE WHEN maximumrows > 0 THEN maximumrows END;
END;
$$;

-- The number of applications the same filters find (SearchDL.GetAppSearchListCount).
CREATE OR REPLACE FUNCTION "SPM_spSearchCount"(attributefilter varchar DEFAULT NULL,
                                              appname varchar DEFAULT NULL,
                                              scorethresholdid int DEFAULT NULL,
                                              orgid int DEFAULT NULL)
RETURNS TABLE ("RecordCount" int)
LANGUAGE sql STABLE AS $$
    SELECT count(*)::int FROM "SPM_fnSearchApplications"(attributefilter, appname, scorethresholdid, orgid);
$$;

-- The attributes to search by: text, then value (SearchDL.GetAttributes); active ones only.
CREATE OR REPLACE FUNCTION "SPM_spGetAttributes"()
RETURNS TABLE ("AttributeName" varchar, "AttributeID" uuid)
LANGUAGE sql STABLE AS $$
    SELECT a."AttributeName", a."AttributeID"
    FROM "Attributes" a
    WHERE a."Active"
    ORDER BY lower(a."AttributeName");
$$;

-- Every organization, the tree flattened into one list in tree order, each named by its path
-- ("Parent > Child") so that equal names under different parents can be told apart.
CREATE OR REPLACE FUNCTION "SPM_spGetFlatOrgListAll"()
RETURNS TABLE ("OrgID" int, "OrgName" varchar)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE t AS (
        SELECT o."OrgID", o."OrgName"::text AS path, ARRAY[lower(o."OrgName")] AS sortkey
        FROM "Organizations" o
        WHERE o."ParentOrgID" IS NULL
        UNION ALL
        SELECT c."OrgID", t.path || ' > ' || c."OrgName", t.sortkey || lower(c."OrgName")
        FROM "Organizations" c JOIN t ON c."ParentOrgID" = t."OrgID"
    )
    SELECT t."OrgID", t.path::varchar FROM t ORDER BY t.sortkey;
$$;

-- The score ranges to search by: value, then text (SearchDL.GetScoreThresholds), highest
-- first; the control marks the first as "(or greater)".
CREATE OR REPLACE FUNCTION "SPM_spGetScoreThreshold"()
RETURNS TABLE ("ScoreRangeID" int, "ScoreName" varchar)
LANGUAGE sql STABLE AS $$
    SELECT r."ScoreRangeID", r."ScoreName"
    FROM "ScoreRanges" r
    ORDER BY r."ThresholdValue" DESC;
$$;

-- An application's saved answers (SearchDL.GetAssesment), from the questionnaire's AppRisk
-- document in "Responses": one row per AppRisk/Responses element, in the order saved (by
-- category, then question). No rows when the application has no saved questionnaire.
CREATE OR REPLACE FUNCTION "SPM_spGetAssesmentReport"(appid int)
RETURNS TABLE ("SortOrder" int, "Category" varchar, "Question" varchar, "Answer" varchar)
LANGUAGE sql STABLE AS $$
    SELECT x."SortOrder", coalesce(x."Category", ''), coalesce(x."Question", ''), x."Answer"
    FROM "Responses" r,
         XMLTABLE('/AppRisk/Responses' PASSING r."AssessmentData"
                  COLUMNS ord FOR ORDINALITY,
                          "SortOrder" int PATH 'SortOrder',
                          "Category" varchar PATH 'Category',
                          "Question" varchar PATH 'Question',
                          "Answer" varchar PATH 'Answer') x
    WHERE r."ApplicationID" = appid
    ORDER BY x.ord;
$$;

/*
 Workflow (Admin/Workflow/Workflow.aspx) and the score range - task mapping
 (Admin/Workflow/TaskMapping.aspx).

 The workflow page reads the active workflow, its lifecycles and its tasks by running the
 procedure names as command text (no parameters) and narrows the rows by WorkFlowID /
 LifeCycleID itself. After a save it binds the same repeaters from the XML it wrote, so the
 result columns carry the names of the page's DataTable columns.
*/

-- The one active workflow ("WorkflowID" is how the page reads it); no row when there is none.
CREATE OR REPLACE FUNCTION "SPM_spGetActiveWorkflow"()
RETURNS TABLE ("WorkflowID" uuid, "WorkFlowName" varchar, "Description" varchar,
               "CreatedBy" varchar, "CreatedDate" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT w."WorkFlowID", w."WorkFlowName", w."Description", w."CreatedBy", w."CreatedDate"
    FROM "Workflows" w
    WHERE w."Active";
$$;

-- The active workflow's lifecycles in their order.
CREATE OR REPLACE FUNCTION "SPM_spGetLifeCycles"()
RETURNS TABLE ("WorkFlowID" uuid, "LifeCycleID" uuid, "LifeCycleName" varchar,
               "Description" varchar, "Order" int, "CreatedBy" varchar, "CreatedDate" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT l."WorkFlowID", l."LifeCycleID", l."LifeCycleName", l."Description", l."Order",
           l."CreatedBy", l."CreatedDate"
    FROM "LifeCycles" l
    JOIN "Workflows" w ON w."WorkFlowID" = l."WorkFlowID"
    WHERE w."Active"
    ORDER BY l."Order";
$$;

-- The tasks of the active workflow's lifecycles, in lifecycle order, then task order.
CREATE OR REPLACE FUNCTION "SPM_spGetTasks"()
RETURNS TABLE ("TaskID" uuid, "LifeCycleID" uuid, "TaskName" varchar, "Description" varchar,
               "Order" int, "CreatedBy" varchar, "CreatedDate" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT t."TaskID", t."LifeCycleID", t."TaskName", t."Description", t."Order",
           t."CreatedBy", t."CreatedDate"
    FROM "Tasks" t
    JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
    JOIN "Workflows" w ON w."WorkFlowID" = l."WorkFlowID"
    WHERE w."Active"
    ORDER BY l."Order", t."Order";
$$;

/*
 Stores a submitted workflow from the page's three DataSet.WriteXml documents (IgnoreSchema):
   <SPMMasterWorkFlow><Workflow> WorkFlowID WorkFlowName Description Status CreatedDate CreatedBy
   <SPMMasterLifeCycle><LifeCycles> WorkFlowID LifeCycleID Active LifeCycleName Description
        CreatedDate CreatedBy ModifiedBy ModifiedDate Order
   <SPMTasks><Tasks> TaskID LifeCycleID TaskName Description CreatedDate CreatedBy Active
 Ids are new upper-case GUIDs; dates are "2010-05-03" or "2010-05-03T00:00:00+01:00" (the
 offset is dropped). The new workflow becomes the only active one; the old rows stay.
 A task whose lifecycle is not in the document is left out with it. No workflow or a name too
 long: APMError005; a description over 1000: APMError012.
*/
CREATE OR REPLACE FUNCTION "SPM_spUploadWorkFlowLifeCycles"(xmlwfdocument xml, xmllcdocument xml,
                                                            xmltsdocument xml)
RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    v_wf record;
BEGIN
    IF coalesce(xmlwfdocument::text, '') = '' THEN
        RAISE EXCEPTION 'APMError005';
    END IF;

    DROP TABLE IF EXISTS pg_temp.wf_lc, pg_temp.wf_ts;
    CREATE TEMP TABLE wf_lc ON COMMIT DROP AS
    SELECT x.*
    FROM XMLTABLE('/SPMMasterLifeCycle/LifeCycles'
                  PASSING (CASE WHEN coalesce(xmllcdocument::text, '') <> '' THEN xmllcdocument
                                ELSE '<SPMMasterLifeCycle/>'::xml END)
                  COLUMNS "WorkFlowID" uuid PATH 'WorkFlowID', "LifeCycleID" uuid PATH 'LifeCycleID',
                          "LifeCycleName" text PATH 'LifeCycleName', "Description" text PATH 'Description',
                          "Order" int PATH 'Order', "CreatedBy" text PATH 'CreatedBy',
                          "CreatedDate" text PATH 'CreatedDate') x;

    CREATE TEMP TABLE wf_ts ON COMMIT DROP AS
    SELECT x.*
    FROM XMLTABLE('/SPMTasks/Tasks'
                  PASSING (CASE WHEN coalesce(xmltsdocument::text, '') <> '' THEN xmltsdocument
                                ELSE '<SPMTasks/>'::xml END)
                  COLUMNS "Position" FOR ORDINALITY, "TaskID" uuid PATH 'TaskID',
                          "LifeCycleID" uuid PATH 'LifeCycleID', "TaskName" text PATH 'TaskName',
                          "Description" text PATH 'Description', "CreatedBy" text PATH 'CreatedBy',
                          "CreatedDate" text PATH 'CreatedDate') x;

    SELECT x.* INTO v_wf
    FROM XMLTABLE('/SPMMasterWorkFlow/Workflow' PASSING xmlwfdocument
                  COLUMNS "WorkFlowID" uuid PATH 'WorkFlowID', "WorkFlowName" text PATH 'WorkFlowName',
                          "Description" text PATH 'Description', "Status" int PATH 'Status',
                          "CreatedBy" text PATH 'CreatedBy', "CreatedDate" text PATH 'CreatedDate') x
    LIMIT 1;

    IF v_wf."WorkFlowID" IS NULL OR coalesce(btrim(v_wf."WorkFlowName"), '') = ''
       OR length(v_wf."WorkFlowName") > 100
       OR EXISTS (SELECT 1 FROM wf_lc WHERE length("LifeCycleName") > 100)
       OR EXISTS (SELECT 1 FROM wf_ts WHERE length("TaskName") > 100) THEN
        RAISE EXCEPTION 'APMError005';
    END IF;
    IF length(v_wf."Description") > 1000
       OR EXISTS (SELECT 1 FROM wf_lc WHERE length("Description") > 1000)
       OR EXISTS (SELECT 1 FROM wf_ts WHERE length("Description") > 1000) THEN
        RAISE EXCEPTION 'APMError012';
    END IF;

    -- One submit at a time, so the second sees the first's workflow when it retires the old one.
    LOCK TABLE "Workflows" IN SHARE ROW EXCLUSIVE MODE;
    IF coalesce(v_wf."Status", 1) <> 0 THEN
        UPDATE "Workflows" SET "Active" = false WHERE "Active";
    END IF;

    INSERT INTO "Workflows" ("WorkFlowID", "WorkFlowName", "Description", "Active", "CreatedBy",
                             "CreatedDate")
    VALUES (v_wf."WorkFlowID", v_wf."WorkFlowName", v_wf."Description",
            coalesce(v_wf."Status", 1) <> 0, coalesce(v_wf."CreatedBy", ''),
            coalesce(v_wf."CreatedDate"::timestamp, localtimestamp));

    INSERT INTO "LifeCycles" ("LifeCycleID", "WorkFlowID", "LifeCycleName", "Description", "Order",
                              "CreatedBy", "CreatedDate")
    SELECT l."LifeCycleID", v_wf."WorkFlowID", l."LifeCycleName", l."Description",
           coalesce(l."Order", 0), coalesce(l."CreatedBy", ''),
           coalesce(l."CreatedDate"::timestamp, localtimestamp)
    FROM wf_lc l
    WHERE l."WorkFlowID" = v_wf."WorkFlowID" AND coalesce(l."LifeCycleName", '') <> '';

    INSERT INTO "Tasks" ("TaskID", "LifeCycleID", "TaskName", "Description", "Order", "CreatedBy",
                         "CreatedDate")
    SELECT t."TaskID", t."LifeCycleID", t."TaskName", t."Description",
           (row_number() OVER (PARTITION BY t."LifeCycleID" ORDER BY t."Position"))::int,
           coalesce(t."CreatedBy", ''), coalesce(t."CreatedDate"::timestamp, localtimestamp)
    FROM wf_ts t
    WHERE coalesce(t."TaskName", '') <> ''
      AND EXISTS (SELECT 1 FROM "LifeCycles" l
                  WHERE l."LifeCycleID" = t."LifeCycleID" AND l."WorkFlowID" = v_wf."WorkFlowID");
END;
$$;

-- ---------------------------------------------------------------- task mapping

-- The score ranges for the mapping page's list, lowest threshold first.
CREATE OR REPLACE FUNCTION "SPM_spGetScoreRangesList"()
RETURNS TABLE ("ScoreRangeID" int, "ScoreName" varchar, "ThresholdValue" int)
LANGUAGE sql STABLE AS $$
    SELECT s."ScoreRangeID", s."ScoreName", s."ThresholdValue"
    FROM "ScoreRanges" s
    ORDER BY s."ThresholdValue";
$$;

-- The active workflow's tasks that are mapped to the score range (active = true) or not
-- (false). sortexpr is TaskName or LifeCycleName and dir ASC or DESC (ScoreRangeTaskBL sends
-- those or NULL for neither); anything else keeps the workflow's order.
CREATE OR REPLACE FUNCTION "SPM_spGetScoreTaskMapping"(scorerangeid int, active boolean,
                                                       dir varchar DEFAULT NULL,
                                                       sortexpr varchar DEFAULT NULL)
RETURNS TABLE ("TaskID" uuid, "TaskName" varchar, "LifeCycleName" varchar)
LANGUAGE plpgsql STABLE AS $$
DECLARE
    v_col text := CASE lower(sortexpr) WHEN 'taskname' THEN 'TaskName'
                                       WHEN 'lifecyclename' THEN 'LifeCycleName' END;
    v_dir text := CASE WHEN upper(dir) = 'DESC' THEN 'DESC' ELSE 'ASC' END;
BEGIN
    RETURN QUERY EXECUTE format(
        'SELECT m."TaskID", m."TaskName", m."LifeCycleName"
         FROM (SELECT t."TaskID", t."TaskName", l."LifeCycleName", l."Order" AS lc_order,
                      t."Order" AS task_order
               FROM "Tasks" t
               JOIN "LifeCycles" l ON l."LifeCycleID" = t."LifeCycleID"
               JOIN "Workflows" w ON w."WorkFlowID" = l."WorkFlowID"
               WHERE w."Active"
                 AND EXISTS (SELECT 1 FROM "ScoreRangeTasks" s
                             WHERE s."ScoreRangeID" = $1 AND s."TaskID" = t."TaskID") = $2) m
         ORDER BY %s lc_order, task_order',
        CASE WHEN v_col IS NULL THEN ''
             ELSE format('lower(m.%I) %s, ', v_col, v_dir) END)
    USING scorerangeid, coalesce(active, true);
END;
$$;

-- Maps a task to a score range; mapping it again changes nothing.
CREATE OR REPLACE FUNCTION "SPM_spCreateScoreTaskMapping"(scorerangeid int, taskid uuid,
                                                          createdby varchar)
RETURNS void
LANGUAGE sql AS $$
    INSERT INTO "ScoreRangeTasks" ("ScoreRangeID", "TaskID", "CreatedBy")
    VALUES (scorerangeid, taskid, coalesce(createdby, ''))
    ON CONFLICT DO NOTHING;
$$;

-- Removes a task's mapping to a score range (ScoreRangeTaskDL.DeleteMapping calls it).
CREATE OR REPLACE FUNCTION "SPM_spUpdateScoreTaskMapping"(scorerangeid int, taskid uuid)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM "ScoreRangeTasks" s
    WHERE s."ScoreRangeID" = scorerangeid AND s."TaskID" = taskid;
$$;
