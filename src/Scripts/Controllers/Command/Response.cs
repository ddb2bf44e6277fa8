/*
 * Carries the result of a structure command: success, an error text, or blockers such as price,
 * missing robots, busy, upgrading or no space. parse shows an error as a notification, or
 * otherwise asks MiniModal to handle the response.
 */
using UnityEngine;

public class Response {

    public bool result;
    public string message;
    public BaseStructure structure;
    public GameResources price;
    public bool robotsMissing;

    public bool isWorking, isUpgrading, noSpace;

    public Response() {
    }

    public Response(BaseStructure structure) {
        this.structure = structure;
    }

    public bool isAllOk() {
        return message == null && price == null && !robotsMissing && !isWorking && !noSpace && !isUpgrading;
    }

    public bool isSolvedByRubits() {
		// True only for a failure without an error text that has at least one blocker.
		return result == false && message == null && (price != null || robotsMissing || noSpace || isWorking || isUpgrading);
    }

    public bool parse(MiniModal.MiniModalDelegate methodDelegated) {
		if (result) {
			return true;
		}
        if (message != null) {
            NotificationManager.add(message);
            Game.instance.setSection(SectionEnum.REGION);
            return true;
        }
        if (MiniModal.instance.open(this, methodDelegated)) {
			return true;
        }
		return false;
    }
    
}
