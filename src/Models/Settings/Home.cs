/*
 * Model for the settings home page; the endpoint count arrives as a string.
 */
using MultiPlug.Base;

namespace MultiPlug.Ext.CFX.Models.Settings
{
    public class Home : MultiPlugBase
    {
        public string CFXEndpointsCount { get; set; }
    }
}
