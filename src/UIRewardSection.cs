public class UIRewardSection
{
}
