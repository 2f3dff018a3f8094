namespace CalneLor
{
    /// <summary>
    /// Values are stored numerically, so the explicit numbers must stay fixed; 4 to 6 are unused.
    /// </summary>
    enum PointType
    {

        Registr = 1,
        Order = 2,
        CheckIn = 3,
        Redeemed = 7
    }

    /// <summary>
    /// Loyalty record types that PointsPage reads, numbered as PointType.
    /// </summary>
    enum REWARD_TYPE
    {
        REWARD_PURCHASED = PointType.Order,
        REWARD_REDEEM = PointType.Redeemed
    }
}
