/*
 * Collects EFAError values from a reply and answers queries over them. Errors can be looked up by
 * module, or by module and code, and fixed BROKER code sets mark invalid origin, destination, via,
 * departure point or date. Each query scans the whole list in insertion order, and duplicates are
 * kept.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Http
{
    public class ErrorContainer
    {
        #region properties
        private List<EFAError> _errors = new List<EFAError>();
        #endregion
        #region methods
        public void AddError(EFAError error)
        {
            _errors.Add(error);
        }

        /// <summary>
        /// Builds the error from its parts and routes it through the single-argument overload, so
        /// both overloads store errors the same way; usage defaults to null.
        /// </summary>
        public void AddError(EFAModule module, int errorCode, string usage = null)
        {
            var error = default(EFAError);
            error.module = module;
            error.code = errorCode;
            error.usage = usage;
            AddError(error);
        }

        public void Clear()
        {
            _errors.Clear();
        }

        public bool ContainsError(EFAModule module)
        {
            foreach (var error in _errors)
            {
                if (error.module == module)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsError(EFAModule module, int errorCode)
        {
            foreach (var error in _errors)
            {
                if (error.module == module && error.code == errorCode)
                {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsDestinationInvalidError()
        {
            return ContainsOdvVerificationError("destination");
        }

        public bool ContainsOriginInvalidError()
        {
            return ContainsOdvVerificationError("origin");
        }

        public bool ContainsViaInvalidError()
        {
            return ContainsOdvVerificationError("via");
        }

        public bool ContainsDeparturePointInvalidError()
        {
            return ContainsOdvVerificationError("dm");
        }

        /// <summary>
        /// A null usage accepts errors with any usage, while a non-null usage must equal the
        /// error's usage exactly, so errors with null usage never match it. Only BROKER errors with
        /// one of the seven listed codes count, e.g. (BROKER, -8011, "via") matches usage "via" but
        /// not "origin".
        /// </summary>
        public bool ContainsOdvVerificationError(string usage)
        {
            foreach (var error in _errors)
            {
                if (usage == null || usage.Equals(error.usage))
                {
                    if (error.module == EFAModule.BROKER && (error.code == -1000 || error.code == -2000 || error.code == -3000
                        || error.code == -8020 || error.code == -8011 || error.code == -8012 || error.code == -8014))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only BROKER code -4001 counts, whatever the usage.
        /// </summary>
        public bool ContainsInvalidDateError()
        {
            foreach (var error in _errors)
            {
                if (error.module == EFAModule.BROKER && (error.code == -4001))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new list, so changing it does not touch the container; it is empty when no
        /// error matches.
        /// </summary>
        public List<EFAError> GetErrors(EFAModule module)
        {
            var errors = new List<EFAError>();
            foreach (var error in _errors)
            {
                if (error.module == module)
                {
                    errors.Add(error);
                }
            }
            return errors;
        }
    }
    #endregion
}
