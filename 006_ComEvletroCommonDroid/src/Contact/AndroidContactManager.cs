/*
 * Searches the phone's contacts for people whose display name starts with the filter, ignoring
 * case, and returns one Odv for each postal address of each match. It reads all contacts through
 * the activity's ContentResolver. For each matching name, it queries that contact's postal-address
 * rows and joins street, postcode and city into PlaceName. Any exception inside the query block is
 * logged, and the addresses collected so far are returned.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Provider;
using Android.Content;
using Android.Database;
using Android.Util;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Contact
{
    public class AndroidContactManager : Com.Evletro.Common.Contact.IContactManager
    {
        public List<Odv> GetMatchingContactAddresses(string filter)
        {
            var activity = Forms.Context as Activity;
            List<Odv> res = new List<Odv>();
            // Upper-casing happens before the try block, so a null filter throws to the caller
            // instead of being logged.
            filter = filter.ToUpper();
            try
            {
                var contentResolver = activity.ContentResolver;

                // With no projection or selection, every contact row and column is read, and the
                // name filter is applied in code.
                var cursor = contentResolver.Query(ContactsContract.Contacts.ContentUri, null, null, null, null);

                if (cursor.Count > 0)
                {
                    while (cursor.MoveToNext())
                    {
                        var id = cursor.GetString(cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Id));
                        var name = cursor.GetString(cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName));

                        // Prefix match on upper-cased text: filter "ab" matches "Abc" and "ABX"
                        // but not "Cab".
                        if (name.ToUpper().StartsWith(filter))
                        {
                            
                            // The two ? placeholders are bound to the contact id and the postal
                            // MIME type, so only that contact's postal-address rows come back.
                            var whereAddress = ContactsContract.Data.InterfaceConsts.ContactId + " = ? AND " +
                                               ContactsContract.Data.InterfaceConsts.Mimetype + " = ?";
                            var whereParametersAddress = new string[]
                                { id, ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType };

                            var cursorAddress = contentResolver.Query(ContactsContract.Data.ContentUri, null,
                                whereAddress, whereParametersAddress, null);
                            while (cursorAddress.MoveToNext())
                            {
                                var street = cursorAddress.GetString(cursorAddress.GetColumnIndex(
                                    ContactsContract.CommonDataKinds.StructuredPostal.Street));

                                var city = cursorAddress.GetString(cursorAddress.GetColumnIndex(
                                    ContactsContract.CommonDataKinds.StructuredPostal.City));

                                var postCode = cursorAddress.GetString(cursorAddress.GetColumnIndex(
                                    ContactsContract.CommonDataKinds.StructuredPostal.Postcode));

                                // Non-empty parts are joined as street, postcode, city, and the
                                // first two are each followed by a space. With only street S and
                                // postcode P set, the result is "S P " with a trailing space.
                                var fullAddress = "";
                                if (street != null && !string.Empty.Equals(street))
                                {
                                    fullAddress += street + " ";
                                }
                                if (postCode != null && !string.Empty.Equals(postCode))
                                {
                                    fullAddress += postCode + " ";
                                }
                                if (city != null && !string.Empty.Equals(city))
                                {
                                    fullAddress += city;
                                }
                                var odv = new Odv
                                {
                                    Name = name,
                                    PlaceName = fullAddress,
                                    Type = "contact"
                                };
                                // The tag is added to every contact result.
                                odv.Tags.Add("DONT_SAVE_IN_PROFILE");

                                // A postal row whose street, postcode and city are all empty gives
                                // an empty PlaceName and is dropped.
                                if (odv.PlaceName != null && odv.PlaceName.Length > 0)
                                {
                                    res.Add(odv);
                                }
                            }
                            // Each contact's address cursor is closed before the next contact row
                            // is read.
                            cursorAddress.Close();
                                }
                            }
                        }
                cursor.Close();
            }
            catch (Exception e)
            {
                // A failure is written to the log twice: first a fixed message, then the exception
                // itself.
                EvletroLogger.e("Contacts Error");
                EvletroLogger.e(e);
            }

            return res;
        }
    }
}
