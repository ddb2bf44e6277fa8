// The receipt of a store purchase, as the store gives it in JSON.
[System.Serializable]
public class UnifiedReceipt {
	public string Store;
	public string TransactionID;
	public string Payload;
}
