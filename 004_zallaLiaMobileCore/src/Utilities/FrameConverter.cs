/*
 * Turns form and choice view models into RecordFrame objects. A form frame sorts its fields by
 * type into scalar, hyperlink and signature value lists. A choice frame holds a single value
 * naming the chosen target node. The field helpers are iterators, so their loops run only when
 * those lists are enumerated, and they read the view model as it is at that time.
 */
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System.Collections.Generic;
using System.Linq;
using System;
	
namespace zallaLia.Mobile.Core.Utilities
{
	static class FrameConverter
	{
		public static RecordFrame GetFrame (FormViewModel viewModel)
		{
			return new RecordFrame () {
				FrameType = FrameType.FormFrame,
				Values = GetScalarFields (viewModel),
				HyperlinkValues = GetHyperlinkField (viewModel),
				SignatureValues = GetSignatureField (viewModel),
			};
		}

		public static RecordFrame GetFrame (ChoiceViewModel viewModel)
		{
			return new RecordFrame () {
				FrameType = FrameType.ChoiceFrame,
				Values = new List<RecordFrameValue> {
					new RecordFrameValue {
						// Fixed key, paired with the target node's sync ID written as text.
						ChoiceKey = "choice",
						Value = viewModel.TargetNodeSyncID.ToString (),
					},
				},
			};
		}

		/// <summary>
		/// Each field except signature and hyperlink ones yields at least one value; an option
		/// field yields one per selected option, so two selected options give two values with the
		/// same FormFieldID.
		/// </summary>
		static IEnumerable<RecordFrameValue> GetScalarFields (FormViewModel viewModel)
		{
			var fields = viewModel.Sections.SelectMany (section => section.Fields);
			foreach (var field in fields) {
				if (field.FieldType == FieldType.Option) {
					foreach (var OptionValue in field.OptionValues) {
						var frameValue = GetFrameValue (field);
						// For options the value is the option's ObjectID as text, which replaces
						// the value GetFrameValue set.
						frameValue.Value = Convert.ToString (OptionValue.ObjectID);
						frameValue.ObjectID = OptionValue.ObjectID;
                        yield return frameValue;
					}
                    // An option field with nothing selected still yields one value, and its Value
                    // is empty because FieldViewModelToValue has no Option case.
                    if (!field.OptionValues.Any())
                    {
                        var frameValue = GetFrameValue(field);
                        yield return frameValue;
                    }
				}
				else if (field.FieldType != FieldType.Signature && field.FieldType != FieldType.Hyperlink) {
					yield return GetFrameValue (field);
				}
			}
		}

		static IEnumerable<RecordFrameHyperlinkValue> GetHyperlinkField (FormViewModel model)
		{
			var allFields = model.Sections.SelectMany (section => section.Fields).ToList ();
			var hyperlinkFields = allFields.Where (field => field.FieldType == FieldType.Hyperlink);
			foreach (var hyperlinkField in hyperlinkFields) {
				yield return new RecordFrameHyperlinkValue () {
					HyperlinkText = hyperlinkField.StringValue,
					Value = hyperlinkField.UrlValue,
					FormFieldID = hyperlinkField.ID,
				};
			}
		}

		static IEnumerable<RecordFrameSignatureValue> GetSignatureField (FormViewModel model)
		{
			var allFields = model.Sections.SelectMany (section => section.Fields).ToList ();
			var signatureFields = allFields.Where (field => field.FieldType == FieldType.Signature);
			foreach (var signatureField in signatureFields) {
				if (signatureField.Signature != null && signatureField.Signature.IsValid) {
					yield return new RecordFrameSignatureValue () {
						StorageKey = signatureField.Signature.StorageKey,
						Value = signatureField.Signature.EncodedImageData,
						SignatureUser = signatureField.Signature.User,
						FormFieldID = signatureField.ID,
					};
				}
				else {
					// A missing or invalid signature still yields an entry that carries only the
					// field ID, so each signature field appears once.
					yield return new RecordFrameSignatureValue () {
						FormFieldID = signatureField.ID,
					};
				}
			}
		}

		static RecordFrameValue GetFrameValue (FormFieldViewModel field)
		{
			return new RecordFrameValue () {
				FormFieldID = field.ID,
				Value = FieldViewModelToValue (field),
				Locked = field.Locked,
			};
		}

		static string FieldViewModelToValue (FormFieldViewModel field)
		{
			switch (field.FieldType) {
			case FieldType.String:
				return field.StringValue;
			case FieldType.Integer:
				if (field.IntegerValue != null) {
					return Convert.ToString (field.IntegerValue);
				}
				// A null integer is sent as "0", not as an empty string.
				return "0";
			case FieldType.Boolean:
				return field.BooleanValue ? "True" : "False";
			case FieldType.Date:
			case FieldType.Time:
			case FieldType.DateTime:
				// The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss form; a null date gives an
				// empty string.
				return field.DateTimeValue != null ? field.DateTimeValue.Value.ToString ("s") : "";
			default:
				return "";
			}
        }
    }
}
