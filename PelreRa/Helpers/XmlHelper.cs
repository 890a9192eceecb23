/*
 * Loads the FAQ list, trying a remote XML file first and falling back to the copy embedded in the
 * app assembly. Each Faq element becomes a FaqModel built from its Question and Answer attributes.
 * Any failure is reported to App Center and returns null instead of a list.
 */
using PelreRa.Classes;
using PelreRa.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace PelreRa.Helpers
{
    #region FAQ_XML
    public static class XmlHelper
    {
        public static async Task<List<FaqModel>> LoadFaqsFromXML()
        {
            List<FaqModel> response = null;
            try
            {
                Assembly assembly = typeof(App).GetTypeInfo().Assembly;

                System.IO.Stream stream;
                try
                {
                    // Network failures and timeouts yield null here, and GetRemoteStream itself
                    // returns null for a non-success status. Both cases fall back to the embedded
                    // resource, while other exceptions go to the outer catch.
                    stream = await GetRemoteStream(AppGlobals.ServerUrl("http://www.faqhost.example/faq.xml"));
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
                {
                    stream = null;
                }

                if (stream == null)
                {
                    stream = assembly.GetManifestResourceStream("PelreRa.GlobalResources.faqs.xml");
                }

                // DTDs are ignored and no external resolver is used; CloseInput makes disposing
                // the reader also close the stream.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, CloseInput = true };
                using XmlReader reader = XmlReader.Create(stream, readerSettings);
                // A Faq element missing either attribute makes the Value lookup fail on null, so
                // the whole load ends in the catch and returns null.
                IEnumerable<FaqModel> faqList = from el in XDocument.Load(reader).Descendants("Faq")
                                            select new FaqModel
                                            {
                                                Question = el.Attribute("Question").Value,
                                                Answer = el.Attribute("Answer").Value
                                            };

                response = faqList.ToList();
                return response;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return response;
            }

        }

        /// <summary>
        /// Reads the whole body into a MemoryStream rewound to position 0, so the returned stream
        /// stays readable after the response and client are disposed. A non-success status returns
        /// null, and a new HttpClient is created on each call.
        /// </summary>
        public static async Task<System.IO.Stream> GetRemoteStream(string faqurl)
        {
            System.IO.Stream ret;

            using (var client = new HttpClient())
            {
                using (var response = await client.GetAsync(faqurl, HttpCompletionOption.ResponseHeadersRead))
                {

                    // If the response doesn't have a success code then just return null.
                    if (!response.IsSuccessStatusCode)
                    {
                        ret = null;
                    }
                    else
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            var memoryStream = new System.IO.MemoryStream();
                            await stream.CopyToAsync(memoryStream);
                            memoryStream.Position = 0;
                            ret = memoryStream;
                        }
                    }

                }

            }

            return ret;
        }
    }
    #endregion
}
