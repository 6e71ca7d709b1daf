/*
 Risk assessment questionnaire (Workflow/Default.aspx) and lifecycle tasks (Workflow/Tasks.aspx),
 through EVMETIAAssessmentDL. Loaded after SPM.sql.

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
