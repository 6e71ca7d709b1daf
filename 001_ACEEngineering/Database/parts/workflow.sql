/*
 Workflow (Admin/Workflow/Workflow.aspx) and the score range - task mapping
 (Admin/Workflow/TaskMapping.aspx). Loaded after SPM.sql.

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
 A task whose lifecycle is not in the document (the page still sends the tasks of a lifecycle
 whose name was cleared) is left out with it. No workflow (the page sends empty documents when
 its validation failed) or a name too long: APMError005; a description over 1000: APMError012.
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
