/*
 * Each control property is write-only, and its setter becomes a SetValue call keyed by the control
 * id plus the property name, so a control keeps no values of its own and none can be read back.
 * Buttons carry an EUIAction that the device invokes when the host sends a command. List buttons
 * own an EUIObjectList that writes its whole contents again on every change. Radial gauges own an
 * EUIRadialValue that writes its min and max through the gauge.
 */
using System;
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// A control of the UI definition. Each value set on it is kept by the device under the
    /// control's id followed by the property name (e.g. "PrimaryFunctionValue") until the next commit.
    /// </summary>
    public abstract class EUIControl
    {
        /// <summary>
        /// The id and property name are joined with no separator, so id "vol" and property "Label"
        /// give the key "volLabel".
        /// </summary>
        internal string Id;
        /// <summary>
        /// EUIDefinition assigns this delegate, and it must be set before any property is written,
        /// since Set calls it directly.
        /// </summary>
        internal Action<string, object> SetValue;

        internal void Set(string property, object value)
        {
            SetValue(Id + property, value);
        }

        public bool Visible { set { Set("Visible", value); } }
    }

    public class EUITile : EUIControl
    {
        public string Icon { set { Set("Icon", value); } }
        public string Status { set { Set("Status", value); } }
        public string SecondaryIcon { set { Set("SecondaryIcon", value); } }
    }

    public class EUILayout : EUIControl
    {
        public string Title { set { Set("Title", value); } }
    }

    public class EUISubHeader : EUIControl
    {
    }

    public class EUITextDisplay : EUIControl
    {
        public string Line1Label { set { Set("Line1Label", value); } }
    }

    public class EUIButton : EUIControl
    {
        /// <summary>
        /// There is one action per button for its lifetime. Handlers attach to its OnCommand and
        /// receive the parameters of the host command.
        /// </summary>
        public EUIAction Action { get; } = new EUIAction();
        public string Label { set { Set("Label", value); } }
        public string Icon { set { Set("Icon", value); } }
        public bool Enabled { set { Set("Enabled", value); } }
    }

    /// <summary>
    /// A button that picks one object of its Source; the command's parameter names the pick.
    /// </summary>
    public class EUIListButton : EUIButton
    {
        /// <summary>
        /// The list is bound to this button, so its Source and SourceType writes go under this
        /// button's id.
        /// </summary>
        public EUIListButton() { Source = new EUIObjectList(this); }
        public EUIObjectList Source { get; private set; }
    }

    public class EUIToggle : EUIControl
    {
        public string Label { set { Set("Label", value); } }
        public string SecondaryLabel { set { Set("SecondaryLabel", value); } }
        public bool Value { set { Set("Value", value); } }
    }

    public class EUIStatusAndButton : EUIControl
    {
        public string Status { set { Set("Status", value); } }
    }

    public class EUIRadialGauge<T> : EUIControl
    {
        /// <summary>
        /// The radial value is created holding this gauge, so SetMinMax called on RadialValue
        /// writes through this gauge.
        /// </summary>
        public EUIRadialGauge() { _radialValue = new EUIRadialValue<T> { Gauge = this }; }
        private readonly EUIRadialValue<T> _radialValue;

        public string Label { set { Set("Label", value); } }
        public string Line1Label { set { Set("Line1Label", value); } }
        public string Line2Label { set { Set("Line2Label", value); } }
        public string GaugeFillColor { set { Set("GaugeFillColor", value); } }
        public EUIRadialValue<T> RadialValue
        {
            get { return _radialValue; }
            // Only Value is written, and the stored _radialValue is kept, so the getter still
            // returns the bound instance. For example, gauge.RadialValue = 40 converts 40 to a new
            // EUIRadialValue and writes 40 under id + "RadialValue".
            set { Set("RadialValue", value.Value); }
        }
    }

    /// <summary>
    /// A gauge's value; a plain value converts to it.
    /// </summary>
    public class EUIRadialValue<T>
    {
        internal EUIControl Gauge;
        internal T Value;

        public void SetMinMax(T min, T max)
        {
            // Min and max are written separately, under RadialMin and then RadialMax.
            Gauge.Set("RadialMin", min);
            Gauge.Set("RadialMax", max);
        }

        /// <summary>
        /// The result has no Gauge, so SetMinMax must not be called on it. It serves only as the
        /// value given to the RadialValue setter, which reads Value alone.
        /// </summary>
        public static implicit operator EUIRadialValue<T>(T value)
        {
            return new EUIRadialValue<T> { Value = value };
        }
    }

    public class EUIAction
    {
        public event EventHandler<EUIActionEventArgs> OnCommand;

        internal void Invoke(object sender, string[] parameters)
        {
            // Nothing is raised when no handler is attached.
            if (OnCommand != null) OnCommand(sender, new EUIActionEventArgs { Parameters = parameters });
        }
    }

    public class EUIActionEventArgs : EventArgs
    {
        public string[] Parameters;
    }

    /// <summary>
    /// An item of a list control's Source.
    /// </summary>
    public class EUIObject
    {
    }

    public class EUIObjectList
    {
        private readonly List<EUIObject> _objects = new List<EUIObject>();
        private readonly EUIControl _control;

        internal EUIObjectList(EUIControl control) { _control = control; }

        public void SetMemberType(Type type)
        {
            // The Type object itself is written as the value, not its name.
            _control.Set("SourceType", type);
        }

        public void Clear()
        {
            _objects.Clear();
            // ToArray writes a new array each time, so later changes to the list do not alter an
            // array already written.
            _control.Set("Source", _objects.ToArray());
        }

        public void AddObject(EUIObject item)
        {
            _objects.Add(item);
            // Each add writes the whole list again, so adding three items writes arrays of one,
            // two and three objects.
            _control.Set("Source", _objects.ToArray());
        }
    }
}
