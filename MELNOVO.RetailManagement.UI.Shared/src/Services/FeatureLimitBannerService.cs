/*
 * Remembers the latest feature key that hit a limit until Clear, and notifies subscribers after
 * yielding once; with no subscriber it only stores the key.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public class FeatureLimitBannerService
    {
        public event Func<string, Task>? OnFeatureLimitReached;

        public string? CurrentFeatureKey { get; private set; }

        public async Task TriggerFeatureLimitAsync(string featureKey)
        {
            CurrentFeatureKey = featureKey;
            if (OnFeatureLimitReached != null)
            {
                await Task.Yield();
                await OnFeatureLimitReached(featureKey);
            }
        }

        public void Clear()
        {
            CurrentFeatureKey = null;
        }
    }
}
