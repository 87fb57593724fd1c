/*
 * Validates a FormFieldViewModel in two independent passes chosen by its FieldType.
 * IsRequiredFieldFilled runs the type's presence predicates only when the field is required.
 * IsFieldLogicValid and ErrorMessageForField walk the type's ValidationState list and evaluate
 * each state's FailCondition from the shared static ValidationErrorses table. The per-type maps
 * are read through dictionary indexers, so a FieldType absent from a map throws
 * KeyNotFoundException rather than passing. Neither pass calls the other, so a field can pass one
 * and fail the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    public class WorkflowFormFieldValidation
    {
        #region Validation Errors

        public static Dictionary<ValidationState, ValidationErrors> ValidationErrorses
            = new Dictionary<ValidationState, ValidationErrors>
            {
                {
                    ValidationState.UrlIsMissingProtocal,
                    new ValidationErrors
                    {
                        ErrorMessage = "Url is missing Protocol (http:// or https://).",
                        FailCondition =
                            model =>
                                ((string.IsNullOrEmpty(model.UrlValue)) && model.IsRequired)
                                ||
                                (!(string.IsNullOrEmpty(model.UrlValue)) &&
                                 !(model.UrlValue.ToLower().StartsWith("http://"))
                                 && !(model.UrlValue.ToLower().StartsWith("https://")))
                    }
                },
                {
                    ValidationState.UrlContainsSpace,
                    new ValidationErrors
                    {
                        ErrorMessage = "Url contains a space.",
                        FailCondition =
                            model =>
                                string.IsNullOrEmpty(model.UrlValue) && model.IsRequired
                                ||
                                (model.UrlValue?.Contains(@" ") ?? false)
                    }
                },
                {
                    ValidationState.EmptyString,
                    new ValidationErrors
                    {
                        ErrorMessage = "String cannot be just spaces.",
                        FailCondition =
                            model =>
                                (model.IsRequired && ((string.IsNullOrEmpty(model.StringValue)) ||
                                 (model.StringValue != null && string.IsNullOrWhiteSpace(model.StringValue))))
                    }
                },
            };
        #endregion
        #region Validation Actions - Required

        /// <summary>
        /// Presence predicates per FieldType; a required field counts as filled only if every
        /// predicate in its list returns true. Empty lists make All return true, so required
        /// Boolean and Integer fields always count as filled. Option requires at least one value
        /// and no value with ObjectID 0. Signature needs a non-empty StorageKey and non-blank
        /// EncodedImageData.
        /// </summary>
        private readonly Dictionary<FieldType, List<Func<FormFieldViewModel, bool>>> _requiredValidationActions =
            new Dictionary<FieldType, List<Func<FormFieldViewModel, bool>>>
            {
                {
                    FieldType.Boolean,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                    }
                },
                {
                    FieldType.Date,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => model.DateTimeValue != null
                    }
                },
                {
                    FieldType.DateTime,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => model.DateTimeValue != null
                    }
                },
                {
                    FieldType.Hyperlink,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => !string.IsNullOrWhiteSpace(model.UrlValue) && !string.IsNullOrEmpty(model.UrlValue)
                    }
                },
                {
                    FieldType.Integer,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                    }
                },
                {
                    FieldType.Option,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => model.OptionValues != null && model.OptionValues.Any(),
                        model => model.OptionValues.All(viewModel => viewModel.ObjectID != 0)
                    }
                },
                {
                    FieldType.Signature,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        (model) => model.Signature != null 
                                   && !string.IsNullOrEmpty(model.Signature.StorageKey)
                                   && !string.IsNullOrWhiteSpace(model.Signature.EncodedImageData)
                    }
                },
                {
                    FieldType.String,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => !string.IsNullOrEmpty(model.StringValue)
                                 && !string.IsNullOrWhiteSpace(model.StringValue)
                    }
                },
                {
                    FieldType.Time,
                    new List<Func<FormFieldViewModel, bool>>
                    {
                        model => model.DateTimeValue != null
                    }
                }
            };

        /// <summary>
        /// Returns true for any non-required field without consulting the map; for a required one,
        /// returns whether all of its type's presence predicates hold.
        /// </summary>
        public bool IsRequiredFieldFilled(FormFieldViewModel formFieldViewModel)
        {
            // Select is lazy and All stops at the first false, so later predicates run only after
            // earlier ones pass; this is what keeps the Option check on ObjectID from reading a
            // null OptionValues list.
            return formFieldViewModel.IsRequired 
                   ? _requiredValidationActions[formFieldViewModel.FieldType]
                       .Select(func => func(formFieldViewModel))
                       .All(booleanReturn => booleanReturn) 
                   : true;
        }

        #endregion
        #region Validation Actions - Field Logic

        private readonly Dictionary<FieldType, List<ValidationState>> _logicValidationActions =
            new Dictionary<FieldType, List<ValidationState>>
            {
                {
                    FieldType.Boolean,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.Date,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.DateTime,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.Hyperlink,
                    new List<ValidationState>
                    {
                        ValidationState.UrlContainsSpace,
                        ValidationState.UrlIsMissingProtocal
                    }
                },
                {
                    FieldType.Integer,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.Option,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.Signature,
                    new List<ValidationState>
                    {
                    }
                },
                {
                    FieldType.String,
                    new List<ValidationState>
                    {
                        ValidationState.EmptyString,
                    }
                },
                {
                    FieldType.Time,
                    new List<ValidationState>
                    {
                    }
                },
            };

        /// <summary>
        /// True when none of the type's listed conditions fails, and an empty list gives true.
        /// IsRequired matters here only through the conditions that test it.
        /// </summary>
        public bool IsFieldLogicValid(FormFieldViewModel formFieldViewModel)
        {
            return _logicValidationActions[formFieldViewModel.FieldType]
                .All(state => !ValidationErrorses[state].FailCondition(formFieldViewModel));
        }

        public string ErrorMessageForField(FormFieldViewModel formFieldViewModel)
        {
            // Checks the states in list order and reports the first failure, so the result is
            // non-empty exactly when IsFieldLogicValid returns false for the same model.
            foreach (var state in _logicValidationActions[formFieldViewModel.FieldType])
            {
                if (ValidationErrorses[state].FailCondition(formFieldViewModel))
                    return ValidationErrorses[state].ErrorMessage;
            }
            // An empty string signals that every listed condition passed.
            return string.Empty;
        }

        #endregion
    }
    
    /// <summary>
    /// Pairs a user-facing message with its failure predicate; FailCondition returning true means
    /// the field is invalid and ErrorMessage should be shown.
    /// </summary>
    public class ValidationErrors
    {
        public string ErrorMessage { get; set; }
        public Func<FormFieldViewModel, bool> FailCondition { get; set; }
    }
}
