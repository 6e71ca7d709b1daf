/*
 Admin pages' procedures: contact types (ContactTypesDL), attributes (AttributesDL), score ranges
 (ScoreRangeDL, and SPM_spGetQuestionMaxAnswerWt for the questionnaire pages too) and
 organizations (OrganizationDL, SPM_spGetParentOrgs through dsLoadDataSet). Loaded after SPM.sql.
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
