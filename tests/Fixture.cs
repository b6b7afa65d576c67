/*
 * Base for tests that drive the extension's apps through Host.Call, with fields given as
 * alternating names and values. Core.Instance is static and shared, so each test's constructor
 * clears its endpoints, and the assembly attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Example;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Extension.Core.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiPlug.Ext.CFX.Tests
{
    /// <summary>
    /// Calls the extension's apps through the example host, as the host fills the context; each
    /// test starts with no endpoints.
    /// </summary>
    public abstract class Fixture
    {
        protected readonly CFX m_Extension = new CFX();

        protected Fixture()
        {
            Core.Instance.CFXEndpoints.Clear();
        }

        protected static List<KeyValuePair<string, string>> Fields(params string[] theNamesAndValues)
        {
            // An odd trailing name is dropped: Fields("a", "1", "b") gives only (a, 1).
            return Enumerable.Range(0, theNamesAndValues.Length / 2)
                .Select(i => new KeyValuePair<string, string>(theNamesAndValues[2 * i], theNamesAndValues[2 * i + 1])).ToList();
        }

        protected Response Call(ViewType theApp, string theRoute, string theMethod, List<KeyValuePair<string, string>> theQuery, List<KeyValuePair<string, string>> theForm)
        {
            ViewBase App = m_Extension.Apps.Value.First(a => a.Type == theApp);
            // The referrer is always the settings URL of the called route.
            return Host.Call(App, theRoute, theMethod, theQuery, theForm, new Uri("http://127.0.0.1:8080/CFX/Settings/" + theRoute));
        }

        protected Response Get(string theRoute, params string[] theQuery)
        {
            return Call(ViewType.Extension, theRoute, "GET", Fields(theQuery), Fields());
        }

        protected Response Post(string theRoute, params string[] theForm)
        {
            return Call(ViewType.Extension, theRoute, "POST", Fields(), Fields(theForm));
        }

        protected CFXEndpointProperties CreateEndpoint(string theGuid, params string[] theForm)
        {
            Post("cfxendpoint", new[] { "Guid", theGuid }.Concat(theForm).ToArray());
            // Single throws unless the POST to cfxendpoint left exactly one endpoint with that
            // Guid, which fails the test early.
            return Core.Instance.CFXEndpoints.Single(e => e.Properties.Guid == theGuid).Properties;
        }
    }
}
