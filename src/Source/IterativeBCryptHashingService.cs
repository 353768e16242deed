/*
 * Hashes text, mainly normalized e-mail addresses, through a chain of bcrypt rounds. Each round's
 * version, cost factor and salt come from the instruction string that the injected salt service
 * returns on every call. Hash splits that string into "$2a$cost$salt" segments and applies them
 * from last to first, feeding each round's hash part into the next. The output is the whole
 * instruction string followed by the last hash. A missing or malformed instruction, or any
 * exception from the bcrypt library, makes it log and return an empty string rather than throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using System.Text.RegularExpressions;
using Atlassian.Api.Hash;
using DevOne.Security.Cryptography.BCrypt;
using slf4net;

namespace Atlassian.Hash.BCrypt
{
    [Export(typeof(IHashingService))]
    public class IterativeBCryptHashingService : IHashingService
    {

        #region Static Fields

        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof (IterativeBCryptHashingService));

        #endregion

        #region Properties

        public ISaltService BCryptSaltService { get; }

        public string Salt { get; }

        #endregion

        [ImportingConstructor]
        public IterativeBCryptHashingService(ISaltService saltService)
        {
            Require.ArgumentNotNull(() => saltService);
            BCryptSaltService = saltService;
        }

        #region Methods

        public string Hash(string source)
        {
            var hashInstructions = BCryptSaltService.GetCurrentSalt();
            logger.Debug("hash instructions [{0}]", hashInstructions);

            if (string.IsNullOrWhiteSpace(hashInstructions))
            {
                logger.Warn("hash instructions are empty. returning empty string");
                return string.Empty;
            }

            var instructions = new List<string>();
            // Each segment is a version, a cost and up to 22 salt characters, and a segment may
            // carry no salt: in "$2a$08$$2a$10$<22 chars>" the first match is "$2a$08$" with an
            // empty salt.
            const string regex = @"\$2[ab]{1}\$[0-9]+\$[^$]{0,22}";
            foreach (Match match in Regex.Matches(hashInstructions, regex))
            {
                instructions.Add(match.Value);
            }
            if (instructions.Count == 0)
            {
                logger.Warn("unable to find instructions from input [{0}]. returning empty string", hashInstructions);
                return string.Empty;
            }

            // Segments run from the end of the string backwards, so in that example the "$2a$10$"
            // round with its salt goes first and the "$2a$08$" round then reuses that salt.
            instructions.Reverse();

            var result = source;

            var sb = new StringBuilder();

            string lastSalt = string.Empty;
            foreach (var instruction in instructions)
            {
                var lastSaltIndex = instruction.LastIndexOf("$", StringComparison.InvariantCultureIgnoreCase);

                //if we found the index and it isn't the last char
                if (lastSaltIndex < 0 || lastSaltIndex == instruction.Length)
                {
                    logger.Warn("unable to find salt for instruction [{0}]. returning empty string", instruction);
                    return string.Empty;
                }

                var instructionSalt = instruction.Substring(instruction.LastIndexOf("$")+1);
                var instructionAlgorithm = instruction.Substring(0, instruction.LastIndexOf("$"));
                logger.Debug("hash salt [{0}]", instructionSalt);
                // An empty salt borrows the salt of the round processed just before it, so the
                // first round processed must carry its own 22-character salt.
                if (string.IsNullOrWhiteSpace(instructionSalt) && !string.IsNullOrWhiteSpace(lastSalt))
                {
                    logger.Info("Salt undefined for instruction [{0}]. using previous salt [{1}]", instruction, lastSalt);
                    instructionSalt = lastSalt;
                }
                else if (string.IsNullOrWhiteSpace(instructionSalt))
                {
                    logger.Warn("Salt is undefined for instruction [{0}] and there is no previous salt. returning empty string", instruction);
                    return string.Empty;
                }
                else if (instructionSalt.Length != 22)
                {
                    logger.Warn("Salt is wrong length short [{0}]. returning empty string", instructionSalt);
                    return string.Empty;
                }

                lastSalt = instructionSalt;

                if (string.IsNullOrWhiteSpace(instructionSalt))
                {
                    logger.Warn("hash salt is empty for instruction [{0}]. returning empty string", instruction);
                    return string.Empty;
                }

                logger.Debug("algorithm [{0}]", instructionAlgorithm);
                // The algorithm part holds only the version letter and digits, so this just maps a
                // "$2b" prefix to "$2a" before the bcrypt library sees it.
                var fixedalgorithm = instructionAlgorithm.Replace("b", "a");
                logger.Debug("fixedalgorithm [{0}]", fixedalgorithm);

                var combined = fixedalgorithm + "$" + instructionSalt;
                logger.Debug("Encoding [{0}] with [{1}]", result, combined);
                string hashed;
                try
                {
                    hashed = BCryptHelper.HashPassword(result, combined);
                }
                catch (Exception)
                {
                    logger.Warn("hash faild for instruction [{0}] and source [{1}]. returning empty string", instruction, result);
                    return string.Empty;
                }


                // The builder is filled only when debug logging is on and feeds only the log line
                // below.
                if (logger.IsDebugEnabled)
                {
                    sb.Append(instructionAlgorithm);
                }

                logger.Debug("Encodings so far [{0}]", sb);

                // The library returns the setting it was given followed by the encoded hash, so
                // cutting off combined's length leaves just the hash characters, which become the
                // next round's input.
                result = hashed.Substring(combined.Length);

                logger.Debug("Got new result [{0}]", result);
            }


            // An output identical to the input is rejected like any other failure.
            if (source.Equals(result))
            {
                logger.Error("hash equals source. returning empty string");
                return string.Empty;
            }

            // The instruction string stays in front of the hash, so the output records every
            // version, cost and salt used to produce it.
            return hashInstructions + result;
        }

        public string HashEmail(string email)
        {
            var cleaned = CleanEmail(email);
            // A failed cleaning gives the empty string back directly, without fetching
            // instructions or hashing.
            return string.IsNullOrWhiteSpace(cleaned)
                ? cleaned
                : this.Hash(cleaned);
        }

        public static string CleanEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                logger.Warn("email is blank. returning empty string");
                return string.Empty;
            }

            if (!email.Contains("@"))
            {
                logger.Warn("email is invalid [{0}]. returning empty string", email);
                return string.Empty;
            }

            var parts = email.ToLower().Split('@');
            if (parts.Length != 2)
            {
                logger.Warn("email is invalid [{0}]. returning empty string", email);
                return string.Copy(string.Empty);
            }

            var username = parts[0].Replace(".", string.Empty);
            if (username.Contains("+"))
            {
                username = username.Substring(0, username.IndexOf("+", StringComparison.InvariantCultureIgnoreCase));
            }
            var domain = parts[1];

            return username + "@" + domain;
        }
        #endregion
    }
}
