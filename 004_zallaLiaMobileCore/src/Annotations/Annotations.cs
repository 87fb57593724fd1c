using System;

namespace zallaLia.Mobile.Core.Annotations
{
	/// <summary>
	/// Indicates that the value of the marked element could be <c>null</c> sometimes, 
	/// so checking for <c>null</c> is required before its usage.
	/// <example><code>
	/// [CanBeNull] object Test() { return null; }
	/// void UseTest() {
	///   var p = Test();
	///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
	/// }
	/// </code></example>
	/// </summary>
	[AttributeUsage (
	AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	/// <summary>
	/// Indicates that the value of the marked element could never be <c>null</c>.
	/// <example><code>
	/// [NotNull] object Foo() {
	///   return null; // Warning: Possible 'null' assignment
	/// }
	/// </code></example>
	/// </summary>
	[AttributeUsage (
	AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>
	/// Indicates that the marked method builds string by format pattern and (optional) arguments.
	/// Parameter, which contains format string, should be given in constructor. The format string
	/// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form.
	/// <example><code>
	/// [StringFormatMethod("message")]
	/// void ShowError(string message, params object[] args) { /* do something */ }
	/// void Foo() {
	///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
	/// }
	/// </code></example>
	/// </summary>
	[AttributeUsage (
	AttributeTargets.Constructor | AttributeTargets.Method)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// The name must match a parameter of the marked method. In the example above it is
		/// "message".
		/// </summary>
		public StringFormatMethodAttribute (string formatParameterName)
		{
			this.FormatParameterName = formatParameterName;
		}

		/// <summary>
		/// This is read by analysis tools. These attributes carry no runtime behaviour of their
		/// own.
		/// </summary>
		public string FormatParameterName {
			get;
			private set;
		}
	}

	/// <summary>
	/// Indicates that the function argument should be string literal and match one
	/// of the parameters of the caller function. For example, ReSharper annotates
	/// the parameter of <see cref="System.ArgumentNullException"/>.
	/// <example><code>
	/// void Foo(string param) {
	///   if (param == null)
	///     throw new ArgumentNullException("par"); // Warning: Cannot resolve symbol
	/// }
	/// </code></example>
	/// </summary>
	[AttributeUsage (AttributeTargets.Parameter)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
	}

	/// <summary>
	/// Indicates that the method is contained in a type that implements
	/// <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface
	/// and this method is used to notify that some property value changed.
	/// </summary>
	/// <remarks>
	/// The method should be non-static and conform to one of the supported signatures:
	/// <list>
	/// <item><c>NotifyChanged(string)</c></item>
	/// <item><c>NotifyChanged(params string[])</c></item>
	/// <item><c>NotifyChanged{T}(Expression{Func{T}})</c></item>
	/// <item><c>NotifyChanged{T,U}(Expression{Func{T,U}})</c></item>
	/// <item><c>SetProperty{T}(ref T, T, string)</c></item>
	/// </list>
	/// </remarks>
	/// <example><code>
	/// public class Foo : INotifyPropertyChanged {
	///   public event PropertyChangedEventHandler PropertyChanged;
	/// 
	///   [NotifyPropertyChangedInvocator]
	///   protected virtual void NotifyChanged(string propertyName) { ... }
	/// 
	///   string _name;
	/// 
	///   public string Name {
	///     get { return _name; }
	///     set { _name = value; NotifyChanged("LastName"); /* Warning */ }
	///   }
	/// }
	/// </code>
	/// Examples of generated notifications:
	/// <list>
	/// <item><c>NotifyChanged("Property")</c></item>
	/// <item><c>NotifyChanged(() =&gt; Property)</c></item>
	/// <item><c>NotifyChanged((VM x) =&gt; x.Property)</c></item>
	/// <item><c>SetProperty(ref myField, value, "Property")</c></item>
	/// </list>
	/// </example>
	[AttributeUsage (AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		/// <summary>
		/// Use this form when the method takes the property name as its only string parameter.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute ()
		{
		}

		/// <summary>
		/// Names the parameter that receives the property name, for signatures such as SetProperty
		/// with several parameters.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute (string parameterName)
		{
			ParameterName = parameterName;
		}

		public string ParameterName {
			get;
			private set;
		}
	}

	/// <summary>
	/// Indicates that marked element should be localized or not.
	/// <example><code>
	/// [LocalizationRequiredAttribute(true)]
	/// class Foo {
	///   string str = "my string"; // Warning: Localizable string
	/// }
	/// </code></example>
	/// </summary>
	[AttributeUsage (AttributeTargets.All, AllowMultiple = false)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form means localization is required.
		/// </summary>
		public LocalizationRequiredAttribute () : this (true)
		{
		}

		public LocalizationRequiredAttribute (bool required)
		{
			Required = required;
		}

		/// <summary>
		/// When false, the marked element is declared as not needing localization.
		/// </summary>
		public bool Required {
			get;
			private set;
		}
	}

	/// <summary>
	/// Can be appplied to symbols which cannot be assigned with the '==' operator due an
	/// implementation detail (e.g. floating point types are error prone even for simple
	/// values like 0.3f, 0.5f and their sum, and caution is required when comparing such values).
	/// </summary>
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
	}

	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type which 
	/// is marked with the target attribute to implement or inherit specific type or 
	/// types.
	/// <example><code>
	/// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
	/// public class ComponentAttribute : Attribute
	/// {}
	/// 
	/// [Component] // ComponentAttribute requires implementing IComponent interface
	/// public class MyComponent : IComponent
	/// {	}
	/// </code></example>
	/// </summary>
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired (typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// The type that targets of the marked attribute must implement or inherit. This attribute
		/// is itself marked as requiring Attribute, so it can only describe attribute types.
		/// </summary>
		[NotNull] public Type BaseType { get; private set; }

		/// <summary>
		/// When applied to a target attribute, specifies a requirement for any type which 
		/// is marked with the target attribute to implement or inherit specific type or 
		/// types.
		/// </summary>
		/// <param name="baseType">El tipo o tipos de los que se deriva el atributo</param>
		/// <example><code>
		/// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
		/// public class ComponentAttribute : Attribute
		/// {}
		/// 
		/// [Component] // ComponentAttribute requires implementing IComponent interface
		/// public class MyComponent : IComponent
		/// {	}
		/// </code></example>
		public BaseTypeRequiredAttribute([NotNull] Type baseType) =>
			BaseType = baseType;
	}
}
