/*
 * Settings view that groups every settings controller under one name. The controller instances and
 * the Id are created once for each SettingsApp object.
 */
using System;
using System.Collections.Generic;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.CFX.Controllers.Settings
{
    class SettingsApp : ViewBase
    {
        /// <summary>
        /// A new Guid for each construction, so the Id is not stable from one creation of the view
        /// to the next.
        /// </summary>
        private readonly Guid m_Id = Guid.NewGuid();
        /// <summary>
        /// These instances are shared by all requests that reach this view.
        /// </summary>
        private readonly Controller[] m_Controllers = new Controller[]
        {
            new Home.HomeController(),
            new CFXEndpoint.CFXEndpointsController(),
            new CFXEndpoint.CFXEndpointController(),
            new CFXEndpoint.CFXEndpointDeleteController(),
            new CFXEndpoint.CFXMessagePublishController(),
            new CFXEndpoint.CFXMessagePublishDeleteController(),
            new CFXEndpoint.CFXMessagePublishSubscriptionDeleteController()
        };

        public override IEnumerable<Controller> Controllers { get { return m_Controllers; } }
        public override Guid Id { get { return m_Id; } }
        public override bool isPartial { get { return true; } }
        public override string Name { get { return "Connected Factory Exchange"; } }
        public override ViewType Type { get { return ViewType.Extension; } }
    }
}
