// Something in progress that can be finished at once with rubits.
public interface IFinishable {
	int getFinishPrice();
	string getMiniModalKey();
	int getUpgradeLeft();
}
