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
