/*
 * Downloads a salt string from a configured URL and returns it trimmed, but only when it contains
 * a bcrypt-style prefix such as "$2a$10$". A blank URL, a web or argument failure, or text that
 * doesn't match all yield an empty string instead of an exception. Composition uses the
 * parameterless constructor, which takes the default URL; the other constructor takes an explicit
 * one.
 */
using System;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using slf4net;
using System.Net;

using Atlassian.Api.Hash;

namespace Atlassian.Hash.BCrypt
{
    [Export(typeof(ISaltService))]
    public class AtlassianSaltService : ISaltService
    {
        #region Static Fields

        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(AtlassianSaltService));

        public static readonly string DefaultUrl = "http://analytics.example/config/uid.onewayhash";

        /// <summary>
        /// The pattern is not anchored, so IsMatch succeeds if one or more "$2a$NN" groups, then
        /// "$" and at least one more character, appear anywhere in the text.
        /// </summary>
        public static readonly Regex SaltRegex = new Regex(@"(\$2[ab]+\$[0-9]+)+\$[\w\W]+");
        
        #endregion

        [ImportingConstructor]
        public AtlassianSaltService()
        {
            Url = DefaultUrl;
        }
        public AtlassianSaltService(string url)
        {
            Require.ArgumentNotNull(()=>url);
            Url = url;
        }

        #region Properties

        public string Url { get; }
        #endregion

        #region Methods

        public string GetCurrentSalt()
        {
            // The constructor rejects only null, so a whitespace URL can reach this point and is
            // turned into an empty result here.
            if (string.IsNullOrWhiteSpace(Url))
            {
                logger.Warn("Url is blank or null. returning empty string.");
                return string.Empty;
            }

            try
            {
                var webClient = new WebClient();
                
                // Trimming first keeps trailing newlines out of the salt, which the hashing
                // service puts verbatim at the front of its output.
                var salt = webClient.DownloadString(Url).Trim();

                if (!SaltRegex.IsMatch(salt))
                {
                    logger.Warn("Resource at [{0}] does not match regex [{1}]. returning empty string.", Url, SaltRegex);
                    return string.Empty;
                }
                return salt;
            }
            catch (WebException ex)
            {
                logger.Warn(ex, "Unable to find resource at [{0}]. returning empty string.", Url);
                return string.Empty;
            }
            catch (ArgumentException ex)
            {
                logger.Warn(ex, "Unable to find resource at [{0}]. returning empty string.", Url);
                return string.Empty;
            }
            
            
        }

        #endregion

    }
}
