/*
 * Keeps the player's gold balance. It listens to the block generator between Start and Dispose,
 * adds each destroyed block's mineral reward, and raises OnGoldChanged after every change.
 * Spending succeeds only for a positive amount no greater than the balance.
 */
using System;
using _Scripts.Managers;
using VContainer.Unity;

public class CurrencyService : IStartable, IDisposable
{
    private readonly BlockGenerator _blockGenerator;
    private const string GoldAddSfx = "GoldAdd";
    private readonly SfxPlayer _sfxPlayer;

    public int Gold { get; private set; }

    public event Action<int> OnGoldChanged;

    public CurrencyService(BlockGenerator blockGenerator,SfxPlayer sfxPlayer)
    {
        _blockGenerator = blockGenerator;
        _sfxPlayer = sfxPlayer;
    }

    public void Start()
    {
        _blockGenerator.OnBlockDestroyed += HandleBlockDestroyed;
    }

    public void Dispose()
    {
        _blockGenerator.OnBlockDestroyed -= HandleBlockDestroyed;
    }

    public void AddGold(int amount)
    {
        // Non-positive amounts are ignored, so zero rewards fire no event or sound.
        if (amount <= 0) return;

        Gold += amount;
        OnGoldChanged?.Invoke(Gold);
        _sfxPlayer.Play(GoldAddSfx);
    }

    public bool TrySpendGold(int amount)
    {
        if (amount <= 0 || Gold < amount)
            return false;

        Gold -= amount;
        OnGoldChanged?.Invoke(Gold);
        return true;
    }

    private void HandleBlockDestroyed(ResourceConfig resource)
    {
        if (resource != null && resource.MineralReward > 0)
        {
            AddGold(resource.MineralReward);
        }
    }
}
