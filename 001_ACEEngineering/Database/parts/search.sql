/*
 The advanced application search (Application/Search.aspx with Controls/SPMSearch.ascx, through
 SearchBL -> SearchDL) and the assessment report (SearchBL.GetAssesmentReport). Loaded after
 SPM.sql.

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
