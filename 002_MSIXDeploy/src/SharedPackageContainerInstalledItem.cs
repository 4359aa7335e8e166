/*
 * Presents one shared package container, held in sspc, to the views together with an optional
 * matching file item. Getters that read sspc tolerate null by returning null, an empty list, zero
 * or an empty string. The match brush and font weight depend only on whether MatchingFileItem is
 * set.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Windows.ApplicationModel;

namespace MSIXDeploy
{
    public class SharedPackageContainerInstalledItem
    {
        public string Id { get 
            {
                if (sspc != null)
                    return sspc.Id;
                return null;
            } }

        public string Name { get
            {
                if (sspc != null)
                    return sspc.Name;
                return null;
            } }

        public List<string> PackageFamilyNames
        {
            get
            {
                if (sspc != null)
                    return sspc.PackageFamilyNames;
                // Returns a fresh empty list on each call, so adding to it stores nothing.
                return new List<string>();
            }
        }

        public int GetFamilyListCountInt
        {
            get
            {
                if (sspc != null)
                    return sspc.PackageFamilyNames.Count;
                return 0;
            }
        }

        /// <summary>
        /// Returns the count as text, or an empty string rather than "0" when there is no
        /// container; the int form above returns 0 instead.
        /// </summary>
        public string GetFamilyListCountString
        {
            get
            {
                if (sspc != null)
                    return sspc.PackageFamilyNames.Count.ToString();
                return "";
            }
        }

        /// <summary>
        /// Joins the family names with ", "; for example, names A and B give "A, B". The result is
        /// empty when there is no container or it lists no names.
        /// </summary>
        public string GetPackageFamilyList
        {
            get
            {
                string list = "";
                if (sspc != null)
                {
                    foreach (var item in sspc.PackageFamilyNames)
                    {
                        if (list.Length > 0)
                            list += ", ";
                        list += item;
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// True whenever MatchingFileItem is assigned, whatever its contents.
        /// </summary>
        public bool GetHasMatchingUnc
        {
            get
            {
                if (MatchingFileItem != null)
                    return true;
                return false;
            }
        }


        /// <summary>
        /// Looks up ConditionImportantGood for a match and BasicForeground otherwise, both from the
        /// application's resources.
        /// </summary>
        public SolidColorBrush GetIsMatchingUncBrush
        {
            get
            {
                if (GetHasMatchingUnc)
                    return System.Windows.Application.Current.Resources["ConditionImportantGood"] as System.Windows.Media.SolidColorBrush;
                return System.Windows.Application.Current.Resources["BasicForeground"] as System.Windows.Media.SolidColorBrush;
            }
        }

        public System.Windows.FontWeight GetIsMatchingUncFontWeight
        {
            get
            {
                if (GetHasMatchingUnc)
                    return System.Windows.FontWeights.UltraBold;
                return System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Source of Id, Name and the family names; may be null.
        /// </summary>
        public SimpleSharedPackageContainer sspc { get; set; }

        public SharedPackageContainerFileItem MatchingFileItem { get; set; }

    }
}
