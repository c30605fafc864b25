/*
 * Multi-value converter that returns the name of the property a group is grouped by. values[0] is
 * a collection whose default view holds the group descriptions, and values[1] is the
 * CollectionViewGroup being shown. It returns an empty string when there aren't exactly two
 * inputs, when the view has no descriptions, or when values[1] isn't a group.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class GroupItemPropertyNameConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string propertyName = "";
            if (values.Length == 2)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(values[0]);
                CollectionViewGroup group = values[1] as CollectionViewGroup;

                if (view != null && view.GroupDescriptions != null && view.GroupDescriptions.Count > 0 && group != null)
                {
                    // A bottom-level group reads the second description when at least two exist.
                    // Every other group reads the first. With grouping by A then B, a bottom-level
                    // group gets B and its parent gets A.
                    int groupIndex = group.IsBottomLevel && view.GroupDescriptions.Count >= 2 ? 1 : 0;
                    propertyName = (view.GroupDescriptions[groupIndex] as PropertyGroupDescription).PropertyName;
                }
            }

            return propertyName;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
