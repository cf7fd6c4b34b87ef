/*
 * Talks to a localization service over HTTP through two subcommands of "locdirect". "login" posts
 * an XML login task with the typed user name and password and stores the session id from the reply
 * in the static SecId. "stringexport" posts an export task that carries that SecId and the current
 * locale. It parses the reply into a string table, passes it to the LocalizationService and
 * refreshes every Bindings component in the loaded scenes. Login therefore has to complete before
 * an export can carry a session id. Both requests run as chained deferred steps, so Execute
 * returns true once the chain has started, and the outcomes appear later in the admin box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Turbine;
using Turbine.Net;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Turbine.Unity.Bindings;
using GameShared;

namespace GameClient
{
    class LocDirectCommand : TopLevelAdminCommand
    {
        /// <summary>
        /// Both subcommands post to this one endpoint; the TASK element in the XML body decides
        /// what the service does.
        /// </summary>
        public const String SERVER = "https://locdir.example:50700/api/v1";

        /// <summary>
        /// Session id shared between the subcommands: the login reply handler writes it and the
        /// export request reads it. It keeps its last value for the life of the process, including
        /// when a later login reply has no secId node.
        /// </summary>
        public static String SecId = null;

        public LocDirectCommand()
        {
            AddSubCommands(new List<IAdminBoxCommand>()
                {
                    new LoginTaskCommand(),
                    new StringExportCommand()
                });
        }

        public override string CommandName
        {
            get{
                return "locdirect";
            }
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return "subcommands: login and stringexport. login before stringexport.";
        }
    }

    class LoginTaskCommand : IAdminBoxCommand
    {
        /// <summary>
        /// Request template where {0} is the user name and {1} the password; they are XML-escaped
        /// before insertion, so characters like '&lt;' or '&amp;' are sent as they were typed.
        /// </summary>
        protected const string StringLogin = @"<?xml version='1.0' encoding='UTF-8'?>
                                          <EXECUTION client='API' version='1.0'>
                                          <TASK name='Login' >
                                          <OBJECT name='Security' />
                                          <WHERE>
                                          <userName>{0}</userName>
                                          <password>{1}</password>
                                          </WHERE>
                                          </TASK>
                                          </EXECUTION>";

        public LoginTaskCommand()
        {
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "login <FirstName.LastName> <Password>: log in to localize direct.";
        }

        public string CommandName
        {
            get
            {
                return "login";
            }
        }

        public bool Execute(string userName, string password, AdminInputBox adminBox)
        {
            WebRequestFactory factory = new WebRequestFactory(new WebRequestFactoryOptions());
            Uri serviceRoot = new Uri(LocDirectCommand.SERVER);

            // Escaping stops quotes, ampersands or angle brackets from breaking the XML; a
            // password "a&b" is sent as "a&amp;b".
            string loginRequestString = string.Format(StringLogin, SecurityElement.Escape(userName), SecurityElement.Escape(password));

            byte[] requestBytes = Encoding.UTF8.GetBytes(loginRequestString);

            IWebRequest webRequest = factory.Create(serviceRoot);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/xml";

            // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII input
            // still matches the bytes that are written.
            webRequest.ContentLength = requestBytes.Length;

            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            adminBox.AddOutputText("Opening connection");

            // Every step passes the scheduler, so the progress messages, the parsing of the reply
            // and the error text from Catch all run through it.
            webRequest.GetRequestStreamDeferred()
                .ThenWaitFor<Stream, IWebResponse>(scheduler, (requestStream) =>
                    {
                        adminBox.AddOutputText("Sending request");

                        requestStream.Write(requestBytes, 0, requestBytes.Length);
                        // The body is written and the stream closed before the response is
                        // requested.
                        requestStream.Close();

                        return webRequest.GetResponseDeferred();
                    })
                .ThenWaitFor<IWebResponse, Stream>(scheduler, (response) =>
                    {
                        adminBox.AddOutputText("Getting response");

                        return response.GetResponseStreamDeferred();
                    })
                .Then(scheduler, (responseStream) =>
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        // With no XmlResolver the document does not fetch external entities or
                        // DTDs named in the reply.
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(responseStream);

                        // The secId comes from the first matching DATASET node, and SecId changes
                        // only when that node exists.
                        XmlNode secId = xmlDocument.SelectSingleNode("//EXECUTION/TASK/RESULTSET/DATASETS/DATASET/secId");
                        if (secId != null)
                        {
                            LocDirectCommand.SecId = secId.InnerText;
                        }
                        // Success or failure is reported only through this MESSAGE text; the
                        // handler checks nothing else.
                        XmlNode message = xmlDocument.SelectSingleNode("//EXECUTION/TASK/RESULTSET/RESULT/MESSAGE");
                        if (message != null)
                        {
                            adminBox.AddOutputText(message.InnerText);
                        }

                    })
                .Catch(scheduler, (Exception ex) =>
                    {
                        adminBox.AddOutputText(ex.ToString());
                    });

            return true;
        }
    }

    class StringExportCommand : IAdminBoxCommand
    {
        protected const string StringExport = @"<?xml version='1.0' encoding='UTF-8'?>
      <EXECUTION secId='{0}' client='API' version='1.0'>
      <TASK name='StringExport'>
      <OBJECT name='String'>
      <exportFields>identifierName;text_{1}</exportFields>
      </OBJECT>
      <WHERE>
      <projectName>Ronin</projectName>
      <folderPaths>Strings/</folderPaths>
      <responseType>ldc</responseType>
      </WHERE>
      </TASK>
      </EXECUTION>";

        public StringExportCommand()
        {
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "stringexport: re-import all strings for the current language from Localize Direct. Change the current language to export strings for that language.";
        }

        public string CommandName
        {
            get
            {
                return "stringexport";
            }
        }

        public bool Execute(AdminInputBox adminBox)
        {
            WebRequestFactory factory = new WebRequestFactory(new WebRequestFactoryOptions());
            Uri serviceRoot = new Uri(LocDirectCommand.SERVER);

            // Removing hyphens turns a locale such as "en-US" into "enUS", which makes the
            // exportFields value "identifierName;text_enUS".
            var languageCode = LocalizationService.Current.CurrentLocale.Replace("-", string.Empty);
            // SecId is read once, here, as the request is built.
            string stringExportString = string.Format(StringExport, LocDirectCommand.SecId, languageCode);
            byte[] requestBytes = Encoding.UTF8.GetBytes(stringExportString);

            IWebRequest webRequest = factory.Create(serviceRoot);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/xml";

            webRequest.ContentLength = requestBytes.Length;

            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            adminBox.AddOutputText("Please wait a moment...");

            webRequest.GetRequestStreamDeferred()
                .ThenWaitFor<Stream, IWebResponse>((requestStream) =>
                    {
                        requestStream.Write(requestBytes, 0, requestBytes.Length);
                        requestStream.Close();

                        return webRequest.GetResponseDeferred();
                    })
                .ThenWaitFor<IWebResponse, Stream>((response) =>
                    {
                        return response.GetResponseStreamDeferred();
                    })
                .Then((responseStream) =>
                    {
                        var responseText = new StreamReader(responseStream, Encoding.UTF8).ReadToEnd();

                        Dictionary<String, String> strings = LocalizationUtils.ParseLDC(responseText);

                        // The service update, the binding refresh and the output run as one queued
                        // task, so bindings are refreshed after InitializeDeferred has been called
                        // with the new strings.
                        scheduler.QueueTask(() =>
                        {
                            LocalizationService.Current.InitializeDeferred(strings);

                            RefreshBindings();

                            adminBox.AddOutputText(string.Format("Loaded new strings for locale {0}", languageCode));
                        });
                    })
                .Catch(scheduler, (Exception ex) =>
                    {
                        adminBox.AddOutputText(ex.ToString());
                    });

            return true;
        }

        /// <summary>
        /// Walks each loaded scene, each root object and all Bindings beneath it and calls Refresh
        /// on each; GetComponentsInChildren without includeInactive skips inactive objects, so
        /// their bindings are not refreshed here.
        /// </summary>
        private void RefreshBindings()
        {
            for (int ii = 0; ii < SceneManager.sceneCount; ++ii)
            {
                var scene = SceneManager.GetSceneAt(ii);

                GameObject[] roots = scene.GetRootGameObjects();

                for (int jj = 0; jj < roots.Length; ++jj)
                {
                    var bindings = roots[jj].GetComponentsInChildren<Bindings>();
                    for (int kk = 0; kk < bindings.Length; ++kk)
                    {
                        bindings[kk].Refresh();
                    }
                }
            }
        }
    }
}
