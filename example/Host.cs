// Stand-in for the plug-in host, not the real one: it loads the CFX extension, serves its apps
// with HttpListener, saves its settings after each POST and fires its subscriptions on
// POST /events/<event id>. Templates are answered as JSON; rendering them is the real host's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Models.Load;
using MultiPlug.Extension.Core.Exchange;
using MultiPlug.Extension.Core.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MultiPlug.Ext.CFX.Example
{
    public static class Host
    {
        /// <summary>
        /// Arguments: the HTTP prefix to serve on 127.0.0.1, and the settings file.
        /// </summary>
        public static void Main(string[] theArgs)
        {
            // Settings load before Start. With no file at the second argument, the extension
            // starts empty and the file is first written after the first POST.
            CFX Extension = new CFX();
            if (File.Exists(theArgs[1]))
            {
                Extension.Load(JsonConvert.DeserializeObject<Root>(File.ReadAllText(theArgs[1])));
            }
            Extension.Start();
            Console.CancelKeyPress += (sender, e) => Extension.Stop();

            HttpListener Listener = new HttpListener();
            Listener.Prefixes.Add(theArgs[0]);
            Listener.Start();
            Console.WriteLine("Serving on " + theArgs[0]);
            // Requests are served one at a time: GetContext blocks until the next request arrives,
            // and Serve, including its settings write, finishes before the next one is taken.
            while (true)
            {
                HttpListenerContext Context = Listener.GetContext();
                try
                {
                    Serve(Extension, Context, theArgs[1]);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    Context.Response.Close();
                }
            }
        }

        private static void Serve(CFX theExtension, HttpListenerContext theContext, string theSettingsFile)
        {
            HttpListenerRequest Request = theContext.Request;
            // The body is parsed as URL-encoded fields for every method and content type; a GET
            // with no body gives an empty list.
            List<KeyValuePair<string, string>> Form = Pairs(new StreamReader(Request.InputStream).ReadToEnd());
            // Example: /CFX/Settings/cfxendpoints gives group 1 Settings and group 3 cfxendpoints,
            // and /events/station.state gives group 2 events and group 3 station.state. Any other
            // path fails the match and leaves every group unsuccessful.
            Match Path = Regex.Match(Request.Url.AbsolutePath, "^/(?:CFX/(Settings|Assets)|(events))/?(.*)$", RegexOptions.IgnoreCase);
            ViewType Type = Path.Groups[1].Value.Equals("Assets", StringComparison.OrdinalIgnoreCase) ? ViewType.Assets : ViewType.Extension;
            ViewBase App = theExtension.Apps.Value.FirstOrDefault(a => a.Type == Type);

            Response Answer = new Response { StatusCode = HttpStatusCode.NotFound };
            if (Path.Groups[2].Success && Request.HttpMethod == "POST")
            {
                Fire(theExtension, Path.Groups[3].Value, Form);
                // Answers 200 with an empty body, since this Response has no template and no
                // bytes.
                Answer = new Response();
            }
            else if (Path.Groups[1].Success)
            {
                // With no Referer header, the request's own URL stands as the referrer.
                Answer = Call(App, Path.Groups[3].Value, Request.HttpMethod, Pairs(Request.Url.Query.TrimStart('?')), Form, Request.UrlReferrer ?? Request.Url);
            }

            HttpListenerResponse Output = theContext.Response;
            Output.StatusCode = (int)Answer.StatusCode;
            if (Answer.Location != null)
            {
                Output.RedirectLocation = Answer.Location.ToString();
            }
            // Raw bytes go out with their own media type. Otherwise the body is JSON of the
            // template key and model, or empty when there is no template key.
            Output.ContentType = Answer.RawBytes == null ? "application/json" : Answer.MediaType;
            byte[] Body = Answer.RawBytes ?? (Answer.Template.Key == null ? new byte[0] :
                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Template = Answer.Template.Key, Model = Answer.Model })));
            Output.OutputStream.Write(Body, 0, Body.Length);
            Output.Close();

            // The answer has already been sent when the file is written. Every POST rewrites it,
            // event POSTs and 404 answers included.
            if (Request.HttpMethod == "POST")
            {
                File.WriteAllText(theSettingsFile, Save(theExtension));
            }
        }

        /// <summary>
        /// Finds the app's controller by its Route (ignoring case), fills its context and calls Get,
        /// or Post with a model bound from the form fields of the same names.
        /// </summary>
        public static Response Call(ViewBase theApp, string theRoute, string theMethod, List<KeyValuePair<string, string>> theQuery,
            List<KeyValuePair<string, string>> theForm, Uri theReferrer)
        {
            // Every controller needs a Route attribute. Routes match ignoring case after slashes
            // are trimmed from both ends, so /Cfxendpoints/ finds cfxendpoints. No match gives a
            // null Method and so a 404.
            Controller Controller = theApp.Controllers.FirstOrDefault(c => c.GetType().GetCustomAttribute<Route>().Value.Equals(theRoute.Trim('/'), StringComparison.OrdinalIgnoreCase));
            // Any method but POST calls Get, and the chosen method must not be overloaded.
            MethodInfo Method = Controller?.GetType().GetMethod(theMethod == "POST" ? "Post" : "Get");
            if (Method == null)
            {
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }

            // Set anew before each call, so the controller reads this request's query, form and
            // referrer.
            Controller.Context = new RequestContext { QueryString = theQuery, FormData = theForm, Referrer = theReferrer };
            return (Response)Method.Invoke(Controller, Method.GetParameters().Select(p => Bind(p.ParameterType, theForm)).ToArray());
        }

        public static void Fire(CFX theExtension, string theEventId, List<KeyValuePair<string, string>> theSubjects)
        {
            Payload Payload = new Payload { Id = theEventId, Subjects = theSubjects.Select(s => new PayloadSubject { Subject = s.Key, Value = s.Value }).ToArray() };
            // Only subscriptions whose Id equals the event id exactly are fired; with none,
            // nothing happens.
            theExtension.Subscriptions.Where(s => s.Id == theEventId).ToList().ForEach(s => s.Fire(Payload));
        }

        /// <summary>
        /// Writes only the [DataMember] members, as the host saves an extension's settings.
        /// </summary>
        public static string Save(CFX theExtension)
        {
            // The resolver applies at every level of the saved object graph, not only to the root
            // object.
            return JsonConvert.SerializeObject(theExtension.Save(), Formatting.Indented, new JsonSerializerSettings { ContractResolver = new DataMemberResolver() });
        }

        private static object Bind(Type theType, List<KeyValuePair<string, string>> theForm)
        {
            object Model = Activator.CreateInstance(theType);
            // Only string and string[] properties are set, matched by exact name; others keep
            // their defaults. Example: two PublishChannels fields give a string[] of both, while a
            // string property takes the first. Fields such as S[0][guid] match no property and
            // reach a controller only through FormData.
            foreach (PropertyInfo Property in theType.GetProperties().Where(p => p.CanWrite))
            {
                string[] Values = theForm.Where(f => f.Key == Property.Name).Select(f => f.Value).ToArray();
                if (Values.Length > 0 && (Property.PropertyType == typeof(string) || Property.PropertyType == typeof(string[])))
                {
                    Property.SetValue(Model, Property.PropertyType == typeof(string) ? (object)Values[0] : Values);
                }
            }
            return Model;
        }

        private static List<KeyValuePair<string, string>> Pairs(string theText)
        {
            Func<string, string> Decode = s => Uri.UnescapeDataString(s.Replace('+', ' '));
            // Empty segments are dropped, and each segment is split at its first '='. Example:
            // a=1&&b&c=x=y gives (a, 1), (b, empty) and (c, x=y).
            return theText.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(Decode(p[0]), p.Length > 1 ? Decode(p[1]) : "")).ToList();
        }

        private class DataMemberResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type theType, MemberSerialization theMemberSerialization)
            {
                return base.CreateProperties(theType, theMemberSerialization).Where(p => p.AttributeProvider.GetAttributes(typeof(DataMemberAttribute), true).Any()).ToList();
            }
        }
    }
}
