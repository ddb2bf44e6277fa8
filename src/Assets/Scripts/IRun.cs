// A screen that Game runs each frame and closes.
public interface IRun {
	void run();
	void close(bool toRegion);
}
