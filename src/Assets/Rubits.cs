using UnityEngine;

public static class Rubits {

    public static int getPrice(GameResources resources) {
        return Mathf.CeilToInt(Mathf.Pow(resources.getCredits() / 150f, 0.68f)) + resources.rubits;
    }

    public static int getPrice(int totalSeconds, int remainingSeconds) {
        if (remainingSeconds <= 120) { //Como esta função é invocada a todo o momento, retorna logo aqui.
            return 1;
        }
        return Mathf.CeilToInt(Mathf.Pow(remainingSeconds - 120, 0.6f) / 10);
    }

}
