// Something in progress that can be cancelled for a refund.
public interface ICancelable {
	string getMiniModalKey();
	GameResources getCancelResources(int dif);
	string getCfgName();
	float getCancelPercentage(int dif);
	BaseStructure getStructure();
	void cancelUpgrade(GameResources resources, float secondsFromStart);
	int getUpgradeLeft();
}
