// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Binding, Droid): binding modes, target bindings and their registry,
// the Swiss `MvxBind` parser, value-converter lookup and the engine that follows INotifyPropertyChanged along dotted paths.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BindingFlags = System.Reflection.BindingFlags;
using System.Text;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Cirrious.MvvmCross.Binding
{
    public enum MvxBindingMode { Default, TwoWay, OneWay, OneTime, OneWayToSource }

    /// <summary>One `Target Source, Converter=..., ConverterParameter=..., Mode=..., FallbackValue=...` clause.</summary>
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public string ConverterName { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }

        /// <summary>Parses the Swiss syntax: clauses split by ';', options split by ',', quotes kept together.</summary>
        public static List<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var clause in Split(text ?? "", ';'))
            {
                var c = clause.Trim();
                if (c.Length == 0)
                    continue;
                var space = c.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                var description = new MvxBindingDescription { TargetName = space < 0 ? c : c.Substring(0, space) };
                var parts = Split(space < 0 ? "" : c.Substring(space + 1), ',');
                for (var i = 0; i < parts.Count; i++)
                {
                    var part = parts[i].Trim();
                    var eq = part.IndexOf('=');
                    if (i == 0 && (eq < 0 || part.StartsWith("'") || part.StartsWith("\"")))
                    {
                        description.SourcePath = Unquote(part) as string ?? part;
                        continue;
                    }
                    if (eq < 0)
                        continue;
                    var key = part.Substring(0, eq).Trim();
                    var value = part.Substring(eq + 1).Trim();
                    // Keys not listed here are ignored in this stub, so a misspelt option binds
                    // silently. MvvmCross's Swiss parser raises an error for an unexpected option
                    // name.
                    switch (key)
                    {
                        case "Converter": description.ConverterName = value; break;
                        case "ConverterParameter": description.ConverterParameter = Unquote(value); break;
                        case "FallbackValue": description.FallbackValue = Unquote(value); break;
                        case "Mode": description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value, true); break;
                        case "Path": description.SourcePath = value; break;
                    }
                }
                if (string.IsNullOrEmpty(description.SourcePath))
                    description.SourcePath = ".";
                result.Add(description);
            }
            return result;
        }

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            var depth = 0;
            foreach (var ch in text)
            {
                // Backslash escapes are not handled: inside quotes the next matching quote always
                // ends the run, and any backslash stays in the text. MvvmCross's parser reads \'
                // and \" inside a quoted string as escaped quotes.
                if (quote != '\0') { if (ch == quote) quote = '\0'; }
                else if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '(' || ch == '[') depth++;
                else if (ch == ')' || ch == ']') depth--;
                else if (ch == separator && depth == 0) { parts.Add(current.ToString()); current.Clear(); continue; }
                current.Append(ch);
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static object Unquote(string value)
        {
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            if (bool.TryParse(value, out var b)) return b;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return value == "null" ? null : value;
        }
    }

    /// <summary>Type conversion used when a bound value reaches a target or travels back to the source.</summary>
    public static class MvxBindingConvert
    {
        public static object To(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || (value is string empty && empty.Length == 0 && type != typeof(string) && !type.IsEnum))
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var target = underlying ?? type;
            try
            {
                if (target == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
                if (target.IsEnum)
                    return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception) when (!type.IsValueType || underlying != null)
            {
                return null;
            }
            catch (Exception)
            {
                return Activator.CreateInstance(type);
            }
            return value;
        }
    }

    /// <summary>
    /// A live binding between one target (a view) and a dotted source path on a data context; two-way targets
    /// write back into the source property.
    /// </summary>
    public class MvxFullBinding : IDisposable
    {
        private readonly MvxBindingDescription _description;
        private readonly IMvxTargetBinding _target;
        private readonly IMvxValueConverter _converter;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private object _dataContext;
        private bool _updatingSource;
        private bool _updatingTarget;

        public MvxFullBinding(MvxBindingDescription description, IMvxTargetBinding target, IMvxValueConverter converter)
        {
            _description = description;
            _target = target;
            _converter = converter;
            var mode = Mode;
            if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource)
                _target.ValueChanged += OnTargetValueChanged;
        }

        public MvxBindingDescription Description => _description;

        private MvxBindingMode Mode => _description.Mode == MvxBindingMode.Default ? _target.DefaultMode : _description.Mode;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                Subscribe();
                if (Mode != MvxBindingMode.OneWayToSource)
                    UpdateTarget();
            }
        }

        /// <summary>
        /// Paths are split only on '.', so an indexed step such as Items[0] is looked up as a
        /// property with that whole name and is never found. MvvmCross's source path parser also
        /// handles indexers.
        /// </summary>
        private string[] Parts => _description.SourcePath == "." ? new string[0] : _description.SourcePath.Split('.');

        private void Subscribe()
        {
            Unsubscribe();
            if (Mode == MvxBindingMode.OneTime || Mode == MvxBindingMode.OneWayToSource)
                return;
            var current = _dataContext;
            foreach (var part in Parts)
            {
                if (current == null)
                    break;
                if (current is INotifyPropertyChanged inpc)
                {
                    var name = part;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            OnSourceChanged();
                    };
                    inpc.PropertyChanged += handler;
                    _subscriptions.Add((inpc, handler));
                }
                current = ReadProperty(current, part, out _);
            }
        }

        private void Unsubscribe()
        {
            foreach (var (source, handler) in _subscriptions)
                source.PropertyChanged -= handler;
            _subscriptions.Clear();
        }

        private void OnSourceChanged()
        {
            Subscribe();
            // MvxNotifyPropertyChanged already raises on the main thread dispatcher, so the target is updated at once.
            if (!_updatingSource)
                UpdateTarget();
        }

        /// <summary>Reads the source value now, converts it and hands it to the target.</summary>
        public void UpdateTarget()
        {
            var found = true;
            object value = _dataContext;
            foreach (var part in Parts)
            {
                if (value == null) { found = false; break; }
                value = ReadProperty(value, part, out found);
                if (!found) break;
            }
            if (!found && _description.FallbackValue == null)
                return;
            _updatingTarget = true;
            try
            {
                if (!found)
                    value = _description.FallbackValue;
                else if (_converter != null)
                    value = _converter.Convert(value, _target.TargetType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                _target.SetValue(value);
            }
            catch (Exception e) { Trace("binding {0} -> {1} failed: {2}", _description.SourcePath, _description.TargetName, e.GetBaseException().Message); }
            finally { _updatingTarget = false; }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_updatingTarget || _dataContext == null)
                return;
            var parts = Parts;
            if (parts.Length == 0)
                return;
            var owner = _dataContext;
            for (var i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = ReadProperty(owner, parts[i], out _);
            var property = owner == null ? null : FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (property == null || !property.CanWrite)
                return;
            var value = e.Value;
            if (_converter != null)
                value = _converter.ConvertBack(value, property.PropertyType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
            _updatingSource = true;
            try { property.SetValue(owner, MvxBindingConvert.To(value, property.PropertyType)); }
            catch (Exception ex) { Trace("binding {0} <- {1} failed: {2}", _description.SourcePath, _description.TargetName, ex.GetBaseException().Message); }
            finally { _updatingSource = false; }
        }

        private static object ReadProperty(object source, string name, out bool found)
        {
            var property = FindProperty(source.GetType(), name);
            found = property != null && property.CanRead && property.GetIndexParameters().Length == 0;
            return found ? property.GetValue(source) : null;
        }

        /// <summary>The most derived public instance property of that name (views and view models hide with `new`).</summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            foreach (var i in type.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null)
                    return p;
            }
            return null;
        }

        public void Dispose()
        {
            Unsubscribe();
            _target.ValueChanged -= OnTargetValueChanged;
            _target.Dispose();
        }

        internal static void Trace(string format, params object[] args)
            => System.Diagnostics.Debug.WriteLine("MvxBind: " + string.Format(format, args));
    }
}

namespace Cirrious.MvvmCross.Binding.Binders
{
    public interface IMvxValueConverterRegistry
    {
    }

    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry, IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => _converters[name] = converter;

        public IMvxValueConverter Find(string name)
            => name != null && _converters.TryGetValue(name, out var converter) ? converter : null;

        /// <summary>Registers every concrete IMvxValueConverter of the assembly by class name minus "ValueConverter"/"Converter".</summary>
        public void Fill(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(IMvxValueConverter).IsAssignableFrom(type)
                    || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                // Only the suffix is trimmed in this stub. MvvmCross also drops a leading "Mvx",
                // so MvxVisibilityValueConverter is registered as Visibility there but as
                // MvxVisibility here.
                var name = type.Name;
                if (name.EndsWith("ValueConverter")) name = name.Substring(0, name.Length - "ValueConverter".Length);
                else if (name.EndsWith("Converter")) name = name.Substring(0, name.Length - "Converter".Length);
                AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(type));
            }
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target) { Target = target; }

        public object Target { get; }
        public abstract Type TargetType { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public abstract void SetValue(object value);
        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        protected virtual void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool isDisposing) { }
    }

    /// <summary>Converts the value to TargetType and hands it to SetValueImpl with the target.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target) { }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
                return;
            SetValueImpl(target, MvxBindingConvert.To(value, TargetType));
        }

        protected abstract void SetValueImpl(object target, object value);
    }

    /// <summary>A public property of the view; with an event named {Property}Changed it is two-way (one-way to source when read-only).</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly PropertyInfo _property;
        private readonly EventInfo _changed;
        private readonly EventHandler _handler;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo property) : base(target)
        {
            _property = property;
            _changed = target.GetType().GetEvent(property.Name + "Changed");
            if (_changed != null && _changed.EventHandlerType == typeof(EventHandler))
            {
                _handler = (s, e) => FireValueChanged(_property.GetValue(Target));
                _changed.AddEventHandler(target, _handler);
            }
        }

        public override Type TargetType => _property.PropertyType;
        public override MvxBindingMode DefaultMode
            => _handler == null ? MvxBindingMode.OneWay : _property.GetSetMethod() == null ? MvxBindingMode.OneWayToSource : MvxBindingMode.TwoWay;

        public override void SetValue(object value)
        {
            // Visibility accepts bools (true is Visible, false is Gone) besides ViewStates and "visible"/"gone" strings.
            if (value is bool b && _property.PropertyType == typeof(ViewStates))
                value = b ? ViewStates.Visible : ViewStates.Gone;
            base.SetValue(value);
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (_property.GetSetMethod() == null || (_handler != null && Equals(_property.GetValue(target), value)))
                return;
            _property.SetValue(target, value);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (_handler != null)
                _changed.RemoveEventHandler(Target, _handler);
        }
    }

    /// <summary>An event of the view (Click, ItemClick, LongClick...) that runs a bound ICommand; Click also follows CanExecute into Enabled.</summary>
    public class MvxEventCommandTargetBinding : MvxTargetBinding
    {
        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventCommandTargetBinding(object target, EventInfo eventInfo) : base(target)
        {
            _event = eventInfo;
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this,
                typeof(MvxEventCommandTargetBinding).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);

        public override void SetValue(object value)
        {
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = value as ICommand;
            if (_command != null)
                _command.CanExecuteChanged += OnCanExecuteChanged;
            OnCanExecuteChanged(null, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            if (_event.Name == "Click" && Target is View view)
                view.Enabled = _command == null || _command.CanExecute(null);
        }

        private void OnEvent(object sender, EventArgs args)
        {
            object parameter = null;
            var position = args?.GetType().GetProperty("Position");
            if (position != null && Target is AbsListView listView && listView.Adapter is IMvxAdapter adapter)
                parameter = adapter.GetRawItem(Convert.ToInt32(position.GetValue(args)));
            if (_command != null && _command.CanExecute(parameter))
                _command.Execute(parameter);
        }

        protected override void Dispose(bool isDisposing)
        {
            _event.RemoveEventHandler(Target, _handler);
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
        }
    }

    /// <summary>`Visible` (true shows) and `Hidden` (true hides) on any view.</summary>
    public class MvxViewVisibleTargetBinding : MvxConvertingTargetBinding
    {
        private readonly bool _hidden;
        public MvxViewVisibleTargetBinding(View target, bool hidden) : base(target) { _hidden = hidden; }
        public override Type TargetType => typeof(bool);
        protected override void SetValueImpl(object target, object value)
            => ((View)target).Visibility = ((bool)value ^ _hidden) ? ViewStates.Visible : ViewStates.Gone;
    }

    /// <summary>Two-way Text on an EditText (the text typed goes back to the source).</summary>
    public class MvxEditTextTextTargetBinding : MvxConvertingTargetBinding
    {
        private readonly EditText _editText;
        public MvxEditTextTextTargetBinding(EditText target) : base(target)
        {
            _editText = target;
            _editText.TextChanged += OnTextChanged;
        }

        public override Type TargetType => typeof(string);
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        private void OnTextChanged(object sender, EventArgs e) => FireValueChanged(_editText.Text);

        protected override void SetValueImpl(object target, object value)
        {
            var text = (string)value ?? "";
            if (_editText.Text != text)
                _editText.Text = text;
        }

        protected override void Dispose(bool isDisposing) => _editText.TextChanged -= OnTextChanged;
    }

    /// <summary>Two-way Checked on a CheckBox or other compound button.</summary>
    public class MvxCompoundButtonCheckedTargetBinding : MvxConvertingTargetBinding
    {
        private readonly CompoundButton _button;
        public MvxCompoundButtonCheckedTargetBinding(CompoundButton target) : base(target)
        {
            _button = target;
            _button.CheckedChange += OnCheckedChange;
        }

        public override Type TargetType => typeof(bool);
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        private void OnCheckedChange(object sender, EventArgs e) => FireValueChanged(_button.Checked);

        protected override void SetValueImpl(object target, object value)
        {
            if (_button.Checked != (bool)value)
                _button.Checked = (bool)value;
        }

        protected override void Dispose(bool isDisposing) => _button.CheckedChange -= OnCheckedChange;
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    /// <summary>Base of the app's own Android target bindings (registered in Setup.FillTargetFactories).</summary>
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target)
        {
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxPluginTargetBindingFactory
    {
        Type TargetType { get; }
        string TargetName { get; }
        IMvxTargetBinding CreateBinding(object target);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly Func<TTarget, IMvxTargetBinding> _creator;

        public MvxCustomBindingFactory(string targetName, Func<TTarget, IMvxTargetBinding> creator)
        {
            TargetName = targetName;
            _creator = creator;
        }

        public Type TargetType => typeof(TTarget);
        public string TargetName { get; }
        public IMvxTargetBinding CreateBinding(object target) => _creator((TTarget)target);
    }

    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    /// <summary>What Setup.FillTargetFactories receives: custom bindings by view type and name, then the built-in ones.</summary>
    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void AddOrOverwrite(IMvxPluginTargetBindingFactory factory);
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName,
            Func<TView, IMvxTargetBinding> creator) where TView : class
            => registry.AddOrOverwrite(new MvxCustomBindingFactory<TView>(customName, creator));
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<IMvxPluginTargetBindingFactory> _factories = new List<IMvxPluginTargetBindingFactory>();

        public void AddOrOverwrite(IMvxPluginTargetBindingFactory factory)
        {
            _factories.RemoveAll(f => f.TargetType == factory.TargetType && f.TargetName == factory.TargetName);
            _factories.Add(factory);
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            // The custom factory for the nearest base type of the view wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var custom = _factories.LastOrDefault(f => f.TargetName == targetName && f.TargetType == type);
                if (custom != null)
                    return custom.CreateBinding(target);
            }
            var byInterface = _factories.LastOrDefault(f => f.TargetName == targetName && f.TargetType.IsInstanceOfType(target));
            if (byInterface != null)
                return byInterface.CreateBinding(target);

            if (target is View view && (targetName == "Visible" || targetName == "Hidden"))
                return new MvxViewVisibleTargetBinding(view, targetName == "Hidden");
            if (targetName == "Text" && target is EditText editText)
                return new MvxEditTextTextTargetBinding(editText);
            if (targetName == "Checked" && target is CompoundButton button)
                return new MvxCompoundButtonCheckedTargetBinding(button);
            var property = MvxFullBinding.FindProperty(target.GetType(), targetName);
            if (property != null && (property.GetSetMethod() != null || target.GetType().GetEvent(targetName + "Changed") != null))
                return new MvxPropertyInfoTargetBinding(target, property);
            var eventInfo = target.GetType().GetEvent(targetName);
            if (eventInfo != null)
                return new MvxEventCommandTargetBinding(target, eventInfo);
            return null;
        }
    }
}
