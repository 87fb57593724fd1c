/*
 * Reads workflow structures from the user database. These are a node with its relationships,
 * choices and each choice's roles and field definitions; a form with its sections and fields; the
 * workflows attached to a form field; and a single form field. Generic table access comes from
 * SqliteRepository<Workflow>, but these queries run directly on UserDatabaseConnection. Child rows
 * are fetched in batched IN queries and grouped in memory by parent ID, so there is no query per
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    class WorkflowRepository : SqliteRepository<Workflow>, IWorkflowRepository
    {
        /// <summary>
        /// This is the same context passed to the base. Here it supplies UserDatabaseConnection,
        /// whereas the base picks a connection by model type.
        /// </summary>
        private readonly IDataContext _context;

        public WorkflowRepository(IDataContext context)
            : base(context)
        {
            _context = context;
        }

        /// <summary>
        ///     Gets the specified workflow node and all of its relationships, choices, choice roles, but not its form.
        /// </summary>
        /// <param name="nodeID"> The ID of the workflow node. </param>
        /// <returns> The workflow node. </returns>
        public WorkflowNode GetWorkflowNode(int nodeID)
        {
            // Single throws if the node ID matches no row or more than one, so a missing node
            // raises an exception and never returns null.
            var node = _context.UserDatabaseConnection.Query<WorkflowNode>(@"
                                    SELECT WorkflowNode.*
                                    FROM WorkflowNode
                                    WHERE WorkflowNode.ID = ?
                                ", nodeID).Single();
            // Relations are the rows that name this node as their ParentNodeID.
            node.Relations = _context.UserDatabaseConnection.Query<WorkflowNodeRelationship>(@"
                                    SELECT WorkflowNodeRelationship.*
                                    FROM WorkflowNodeRelationship
                                    WHERE WorkflowNodeRelationship.ParentNodeID = ?
                                ", nodeID);
            node.Choices = _context.UserDatabaseConnection.Query<WorkflowChoice>(@"
                                    SELECT WorkflowChoice.*
                                    FROM WorkflowChoice
                                    WHERE WorkflowChoice.WorkflowNodeID = ?
                                ", nodeID);
            // With no choices, the role and field queries are skipped, which also avoids building
            // an empty IN list.
            if (node.Choices.Any())
            {
                // The IDs are written straight into the SQL text; for choices 3 and 7 the clause
                // reads "IN (3, 7)".
                var choiceIds = node.Choices.Select((choice) => { return choice.ID; }).ToArray();
                var choiceRoleQuery =
                    string.Format(
                        "SELECT WorkflowChoiceRole.* FROM WorkflowChoiceRole WHERE WorkflowChoiceRole.WorkflowChoiceID IN ({0});",
                        string.Join<int>(", ", choiceIds));
                // Groups the roles into arrays keyed by WorkflowChoiceID, so each choice finds its
                // roles by key without another query.
                var choiceRolesByChoice = _context.UserDatabaseConnection.Query<WorkflowChoiceRole>(choiceRoleQuery)
                    .GroupBy((x) => { return x.WorkflowChoiceID; })
                    .ToDictionary((g) => { return g.Key; }, 
                        (g) => { return g.Select((x) => { return x; }).ToArray();
                    });
                var choiceFieldQuery =
                    string.Format(
                        "SELECT WorkflowChoiceFieldDefinition.* FROM WorkflowChoiceFieldDefinition WHERE WorkflowChoiceFieldDefinition.WorkflowChoiceID IN ({0});",
                        string.Join<int>(", ", choiceIds));
                // Field definitions are grouped the same way as the roles, keyed by choice ID.
                var fieldForChoices = _context.UserDatabaseConnection.Query<WorkflowChoiceFieldDefinition>(choiceFieldQuery)
                    .GroupBy((x) => { return x.WorkflowChoiceID; })
                    .ToDictionary((g) => { return g.Key; }, (g) => { return g.Select((x) => { return x; }).ToArray(); });
                // A choice with no roles or no field definitions gets an empty list, never null,
                // so both collections can be enumerated on every loaded choice.
                foreach (var choice in node.Choices)
                {
                    if (choiceRolesByChoice.ContainsKey(choice.ID))
                    {
                        choice.WorkflowChoiceRoles = choiceRolesByChoice[choice.ID];
                    }
                    else
                    {
                        choice.WorkflowChoiceRoles = new List<WorkflowChoiceRole>();
                    }
                    if (fieldForChoices.ContainsKey(choice.ID))
                    {
                        choice.WorkflowChoiceFieldDefinitions = fieldForChoices[choice.ID];
                    }
                    else
                    {
                        choice.WorkflowChoiceFieldDefinitions = new List<WorkflowChoiceFieldDefinition>();
                    }
                }
            }
            return node;
        }

        /// <summary>
        ///     Gets the workflow form and its fields.
        /// </summary>
        /// <param name="workflowFormID"> The workflow form ID. </param>
        /// <returns> The workflow form. </returns>
        public WorkflowForm GetWorkflowForm(int workflowFormID)
        {
            const string workflowFormQuery = @"
                                            SELECT WorkflowForm.*
                                            FROM WorkflowForm
                                            WHERE WorkflowForm.ID = ?
                                        ";
            // Single throws when the form ID is missing or matches more than one row.
            var form = _context.UserDatabaseConnection.Query<WorkflowForm>(workflowFormQuery, workflowFormID).Single();
            const string sectionQuery = @"
                                        SELECT WorkflowFormSection.*
                                        FROM WorkflowFormSection
                                        WHERE WorkflowFormSection.WorkflowFormID = ?
                                    ";
            form.Sections = _context.UserDatabaseConnection.Query<WorkflowFormSection>(sectionQuery, workflowFormID);

            //build the field-by-section query with the correct number of params
            const string formFieldQuery = @"
                                        SELECT WorkflowFormField.*
                                        FROM WorkflowFormField
                                        WHERE WorkflowFormField.WorkflowFormSectionID IN ({0})
                                  " ;
            // Builds one "?" per section, so three sections give "IN (?, ?, ?)", and the section
            // IDs are then passed as the matching parameters in the same order.
            var parametersString = string.Join(", ", form.Sections.Select((sec) => { return "?"; }));
            var formattedQuery = string.Format(formFieldQuery, parametersString);

            // All fields come back in one query, grouped by WorkflowFormSectionID, and each group
            // is handed to its section.
            foreach (var formFields in _context.UserDatabaseConnection.Query<WorkflowFormField>(formattedQuery, form.Sections.Select((sec) => { return (object) sec.ID; }).ToArray()).GroupBy((fld) => { return fld.WorkflowFormSectionID; }))
            {
                // Single requires exactly one loaded section with that ID. Sections without fields
                // are never touched here, so their Fields keep the value they had after loading.
                form.Sections.Single((sec) => { return sec.ID == formFields.Key; }).Fields = formFields;
            }
            return form;
        }

        /// <summary>
        ///     Gets the workflows that may be invoked by the specified form field.
        /// </summary>
        /// <param name="workflowFormFieldID"> The ID of the form field. </param>
        /// <returns> The workflows that may be invoked by the form field. </returns>
        public IEnumerable<FormFieldWorkflow> GetWorkflowsForForm(int workflowFormFieldID)
        {
            // This is an iterator, so the query runs only when the result is enumerated, and it
            // runs again on each new enumeration.
            var formFieldWorkflows = _context.UserDatabaseConnection.Query<FormFieldWorkflow>(@"
                            SELECT FormFieldWorkflow.*
                            FROM FormFieldWorkflow
                            WHERE FormFieldWorkflow.WorkflowFormFieldID = ?
                        ", workflowFormFieldID);
            foreach (var formFieldWorkflow in formFieldWorkflows)
            {
                // Lazy loaders are filled against the user database connection one item at a time,
                // just before each item is yielded.
                LazyLoader.FillLazyLoaders(formFieldWorkflow, _context.UserDatabaseConnection);
                yield return formFieldWorkflow;
            }
        }

        /// <summary>
        ///     Gets the workflow form field with no relationships
        /// </summary>
        /// <param name="workflowFormFieldID"> The ID of the form field. </param>
        /// <returns> The workflow form field, if one is found. </returns>
        public WorkflowFormField GetWorkflowFormField(int workflowFormFieldID)
        {
            // SingleOrDefault returns null when no field has the ID and throws if more than one
            // does; no related rows are loaded.
            return _context.UserDatabaseConnection.Query<WorkflowFormField>(@"
                                    SELECT WorkflowFormField.*
                                    FROM WorkflowFormField
                                    WHERE WorkflowFormField.ID = ?
                                ", workflowFormFieldID).SingleOrDefault();
        }
    }
}
