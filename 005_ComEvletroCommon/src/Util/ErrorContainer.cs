/*
 * Collects error records, each with a module, an integer code and an optional usage label, in one
 * list kept in the order they were added, and answers queries over it. Every lookup scans the
 * whole list. The four named checks each pass a fixed usage label to ContainsOdvVerificationError,
 * which counts only BROKER errors with one of a fixed set of codes.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public class ErrorContainer
    {
        /// <summary>
        /// Duplicates are kept and the list has no cap, so entries stay until Clear is called.
        /// </summary>
        private List<EFAError> _errors = new List<EFAError>();

        public void AddError(EFAError error)
        {
            _errors.Add(error);
        }

        /// <summary>
        /// Usage defaults to null, and ContainsOdvVerificationError never matches a null usage when
        /// it is given a non-null label.
        /// </summary>
        public void AddError(EFAModule module, int errorCode, string usage = null)
        {
            EFAError errorObject = new EFAError();
            errorObject.module = module;
            errorObject.code = errorCode;
            errorObject.usage = usage;
            AddError(errorObject);
        }

        public void Clear()
        {
            _errors.Clear();
        }

        /// <summary>
        /// Returns at the first match, and returns false on an empty list.
        /// </summary>
        public Boolean ContainsError(EFAModule module)
        {
            foreach (EFAError e in _errors)
            {
                if (e.module == module)
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean ContainsError(EFAModule module, int errorCode)
        {
            foreach (EFAError e in _errors)
            {
                if (e.module == module && e.code == errorCode)
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean ContainsDestinationInvalidError()
        {
            return ContainsOdvVerificationError("destination");
        }

        public Boolean ContainsOriginInvalidError()
        {
            return ContainsOdvVerificationError("origin");
        }

        public Boolean ContainsViaInvalidError()
        {
            return ContainsOdvVerificationError("via");
        }

        public Boolean ContainsDeparturePointInvalidError()
        {
            return ContainsOdvVerificationError("dm");
        }

        /// <summary>
        /// A null usage matches every record. A non-null usage matches only an equal string,
        /// compared case-sensitively. For example, a BROKER error -2000 with usage "via" makes
        /// ContainsViaInvalidError true but ContainsOriginInvalidError false.
        /// </summary>
        public Boolean ContainsOdvVerificationError(string usage)
        {
            foreach (EFAError e in _errors)
            {
                if (usage == null || usage.Equals(e.usage))
                {
                    if (e.module == EFAModule.BROKER)
                    {
                        // Only these seven codes count, so any other BROKER code is skipped here.
                        if (e.code == -1000 || e.code == -2000 || e.code == -3000 || e.code == -8020 || e.code == -8011 || e.code == -8012 || e.code == -8014)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on each call, so the caller can change it without touching the stored
        /// errors. It is empty when nothing matches.
        /// </summary>
        public List<EFAError> GetErrors(EFAModule module)
        {
            List<EFAError> result = new List<EFAError>();
            foreach (EFAError e in _errors)
            {
                if (e.module == module)
                {
                    result.Add(e);
                }
            }
            return result;
        }
    }

    public enum EFAModule
    {
        BROKER,
        IT_KERNEL,
        PT_KERNEL
    }

    /// <summary>
    /// As a value type, it is copied into the list by AddError, so editing the caller's variable
    /// afterwards leaves the stored entry unchanged.
    /// </summary>
    public struct EFAError
    {
        public EFAModule module;
        public int code;
        public string usage;
    }
}
