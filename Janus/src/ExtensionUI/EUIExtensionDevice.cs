using System.Xml.Linq;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// Extension device whose page comes from its UI definition: BindToUI builds a control for each
    /// id, the values set on the controls are committed to the host with Commit, and a command from
    /// the host goes to the Action of the control it names.
    /// </summary>
    public abstract class EUIExtensionDevice : AExtensionDevice
    {
        private EUIDefinition _ui;

        protected void BindToUI()
        {
            _ui = new EUIDefinition(XDocument.Parse(GetUiDefinition(UiFolderPath)), SetValue);
            OnUICreated(_ui);
            OnUIBound(_ui);
        }

        protected abstract void OnUICreated(EUIDefinition ui);
        protected abstract void OnUIBound(EUIDefinition ui);

        public override IOperationResult DoCommand(string command, params string[] parameters)
        {
            EUIButton button = _ui == null ? null : _ui[command] as EUIButton;
            if (button == null)
            {
                return new OperationResult(OperationResultCode.Error);
            }
            button.Action.Invoke(button, parameters);
            return new OperationResult(OperationResultCode.Success);
        }
    }
}
