/*
 * Upgrades a measurement component in place. The source identifier "DblL0004" becomes "IntL0001"
 * and its double values become ints. The identifier is then looked up in a rename table.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    public class MeasurementComponentMigration
    {
        readonly Dictionary<string, string> _movedIdentifiers = new();

        public void Migrate(MeasurementComponent component)
        {
            // A component without an identifier is left untouched.
            if (component.SourceIdentifier == null)
            {
                return;
            }
            if (component.SourceIdentifier == "DblL0004")
            {
                component.SourceIdentifier = "IntL0001";
                ConvertFromDoubleListToIntList(component);
            }
            // The lookup uses the already updated identifier, so "IntL0001" can be renamed again
            // here.
            if (_movedIdentifiers.TryGetValue(component.SourceIdentifier, out var newLocationIdentifier))
            {
                component.SourceIdentifier = newLocationIdentifier;
            }
        }

        private void ConvertFromDoubleListToIntList(MeasurementComponent component)
        {
            // Other data shapes keep their values even though the identifier was already changed.
            if (component.Data is not SingleMeasurementData singleMeasurementData)
            {
                return;
            }
            // IEnumerable<double> covers arrays and lists of plain doubles, and nullable doubles
            // are tried separately.
            var doubleCol = singleMeasurementData.Value as System.Collections.Generic.IEnumerable<double?>;
            var concreteList = singleMeasurementData.Value as System.Collections.Generic.IEnumerable<double>;

            var newList = new List<int>();
            if (concreteList != null)
            {
                // Convert.ToInt32 rounds half to even (2.5 gives 2, 3.5 gives 4) and throws on
                // values outside the int range.
                newList.AddRange(concreteList.Select(Convert.ToInt32));
            }
            else
            {
                // If neither shape matches, the value becomes an empty list.
                var safeCol = doubleCol ?? [];
                // Null entries are dropped, so the result can be shorter than the source.
                newList.AddRange(safeCol.Where(d => d.HasValue).Select(d => Convert.ToInt32(d!.Value)));
            }

            component.Data.Value = newList;
        }
    }
}
