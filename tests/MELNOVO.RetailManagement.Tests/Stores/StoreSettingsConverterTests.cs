/*
 * Checks that StoreSettingsConverter maps StoreSettingsModel to a dictionary and back without
 * loss. Each writable property is first moved off its default, so any property the converter drops
 * comes back as its default and fails the check. An empty dictionary must give a default model.
 */
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.Tests.Stores;

public class StoreSettingsConverterTests
{
    [Fact]
    public void Every_setting_survives_the_dictionary_round_trip_and_missing_keys_take_the_defaults()
    {
        var model = new StoreSettingsModel();
        var properties = typeof(StoreSettingsModel).GetProperties().Where(p => p.CanWrite).ToList();
        foreach (var p in properties)
        {
            object value = p.GetValue(model) switch
            {
                bool b => !b,
                int i => i + 7,
                decimal d => d + 2.5m,
                _ => p.Name + " changed",
            };
            p.SetValue(model, value);
        }

        var back = StoreSettingsConverter.ToModel(StoreSettingsConverter.ToDictionary(model));

        // Pairing each value with the property name makes a failure name the property.
        Assert.All(properties, p => Assert.Equal((p.Name, p.GetValue(model)), (p.Name, p.GetValue(back))));
        var defaults = new StoreSettingsModel();
        var fromEmpty = StoreSettingsConverter.ToModel(new());
        Assert.All(properties, p => Assert.Equal((p.Name, p.GetValue(defaults)), (p.Name, p.GetValue(fromEmpty))));
    }
}
