/*
 * Entry point of the extension. It hands load, start, stop and save to the shared Core singleton
 * and exposes two views, one for assets and one for settings. Subscriptions are gathered from
 * every message publish of every endpoint each time the property is read, so additions and
 * removals made through the settings pages show up on the next read. Load fills the endpoint list
 * and Start then opens it, so Load has to run first for saved endpoints to be opened.
 */
using System;
using System.Collections.Generic;
using CFX;
using MultiPlug.Ext.CFX.Components;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Controllers.Settings;
using MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint;
using MultiPlug.Ext.CFX.Controllers.Settings.Home;
using MultiPlug.Ext.CFX.Controllers.Assets;
using MultiPlug.Ext.CFX.Models.Load;
using MultiPlug.Ext.CFX.Models.Settings;
using MultiPlug.Ext.CFX.Properties;
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.CFX
{
    public class CFX : ExtensionBase
    {
        /// <summary>
        /// Built once per extension instance, so every read of Apps returns the same two view
        /// objects.
        /// </summary>
        private MultiPlugType<ViewBase[]> m_Apps = new MultiPlugType<ViewBase[]>
        {
            Value = new ViewBase[]
                {
                    new AssetsEndpoint(),
                    new SettingsApp()
                }
        };

        public override MultiPlugType<ViewBase[]> Apps { get { return m_Apps; } }

        public override List<Subscription> Subscriptions 
        { 
            get 
            {
                List<Subscription> subs = new List<Subscription>();
                
                // Flattens two levels, endpoints then their messages. With no endpoints, or no
                // messages, the result is an empty list rather than null.
                Core.Instance.CFXEndpoints.ForEach(ep => ep.Properties.Messages.ForEach( m => subs.AddRange(m.Properties.Subscriptions)));
                
                return subs;
            }
        }
        public override event EventHandler<MultiPlugType<ViewBase[]>> AppsUpdated;
        public override event EventHandler<List<Event>> EventsUpdated;
        public override event EventHandler<List<Subscription>> SubscriptionsUpdated;

        public void Load(Root theRoot)
        {
            Core.Instance.Load(theRoot);
        }

        public override object Save()
        {
            // Returns the live singleton itself as the object to persist, so its DataMember
            // members make up the saved data.
            return Core.Instance;
        }

        public override void Start()
        {
            Core.Instance.Start();
        }

        public override void Stop()
        {
            Core.Instance.Stop();
        }
    }
}
