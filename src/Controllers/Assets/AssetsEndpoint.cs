/*
 * Gives the host an assets app whose one controller answers the logo route with the logo resource
 * encoded as PNG. The example host sends such raw bytes with their media type instead of a
 * template.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Properties;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Ext.CFX.Controllers.Assets
{
    /// <summary>
    /// Serves the images that the settings templates show.
    /// </summary>
    class AssetsEndpoint : ViewBase
    {
        /// <summary>
        /// A new Id is made for each instance of the app.
        /// </summary>
        private readonly Guid m_Id = Guid.NewGuid();
        private readonly Controller[] m_Controllers = new Controller[]
        {
            new LogoController()
        };

        public override IEnumerable<Controller> Controllers { get { return m_Controllers; } }
        public override Guid Id { get { return m_Id; } }
        public override bool isPartial { get { return false; } }
        public override string Name { get { return "Connected Factory Exchange Assets"; } }
        public override ViewType Type { get { return ViewType.Assets; } }
    }

    [Route("images/ipc-cfx-logo.png")]
    class LogoController : Controller
    {
        public Response Get()
        {
            using (MemoryStream Png = new MemoryStream())
            {
                // The image is encoded again on every request; the stream is disposed after
                // ToArray copies out its bytes.
                Resources.ipc_cfx_logo.Save(Png, ImageFormat.Png);
                return new Response { RawBytes = Png.ToArray(), MediaType = "image/png" };
            }
        }
    }
}
