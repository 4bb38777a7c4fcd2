/*
 * The UI definition's XML is turned into typed controls. Every element at any depth that has an id
 * attribute and a known local name becomes a control, wired to the setValue delegate given by the
 * device. The indexer lets the device find the control named in a host command, and Tile gives
 * direct access to a tile control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// The controls of a UI definition by id; elements that are not controls (e.g. translations) are
    /// skipped.
    /// </summary>
    public class EUIDefinition
    {
        private readonly Dictionary<string, EUIControl> _controls = new Dictionary<string, EUIControl>();

        public EUITile Tile { get; private set; }

        /// <summary>
        /// Null for an id the definition does not have.
        /// </summary>
        public EUIControl this[string id]
        {
            get
            {
                EUIControl control;
                _controls.TryGetValue(id, out control);
                return control;
            }
        }

        internal EUIDefinition(XDocument xml, Action<string, object> setValue)
        {
            foreach (XElement element in xml.Descendants().Where(e => e.Attribute("id") != null))
            {
                // Matching uses the local name, so a namespace on the element does not matter.
                // Radial gauges are always built with int values.
                EUIControl control = element.Name.LocalName switch
                {
                    "tile" => new EUITile(),
                    "layout" => new EUILayout(),
                    "listButton" => new EUIListButton(),
                    "subHeader" => new EUISubHeader(),
                    "textDisplay" => new EUITextDisplay(),
                    "button" => new EUIButton(),
                    "radialGauge" => new EUIRadialGauge<int>(),
                    "toggle" => new EUIToggle(),
                    "statusAndButton" => new EUIStatusAndButton(),
                    _ => null
                };
                if (control != null)
                {
                    control.Id = (string)element.Attribute("id");
                    control.SetValue = setValue;
                    // A later element with the same id replaces the earlier control in the map.
                    _controls[control.Id] = control;
                }
            }
            // This is an EUITile from the map, or null when no tile element has an id.
            Tile = _controls.Values.OfType<EUITile>().FirstOrDefault();
        }
    }
}
