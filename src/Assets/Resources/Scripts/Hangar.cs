/*
 * Handles ship building for one hangar building. build either queues affordable ships as local
 * work and batches a server request, or puts unaffordable ones in a pending list. HangarRequest
 * merges close, repeated calls for the same action and ship into one server message. run flushes a
 * batch once it goes stale, while close and buyWork flush at once. Pending ships count toward used
 * space until buyPending replays them through build or clearPending drops them. setBuilding must
 * be called before any method that reads `building`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hangar {
    private Building building;
    private WorkingHangar workPending;
    private HangarRequest hangarRequest;

    public Hangar() {
        hangarRequest = new HangarRequest();
    }

    public void run() {
        hangarRequest.check();
    }

    public void close() {
        hangarRequest.send();
    }

    public void buyWork() {
        hangarRequest.send();
    }

    public void setBuilding(Building building) {
        this.building = building;
    }

    public Building getBuilding() {
        return building;
    }

    /// <summary>
    /// DISABLED if requirements are unmet. AVAILABLE needs no upgrade running, space for one ship
    /// and money for one. Otherwise the status is REGULAR, and HIDDEN is never returned here.
    /// </summary>
    public UNIT_STATUS getStatus(CfgShip cfg) {
        if (!cfg.isFulfilled()) {
            return UNIT_STATUS.DISABLED;
        }

        if (!isUpgrading() && hasSpace(cfg) && Region.instance.canBuy(cfg.getPrice(), false)) {
            return UNIT_STATUS.AVAILABLE;
        }

        return UNIT_STATUS.REGULAR;
    }

    private bool hasSpace(CfgShip cfg) {
        // Occupied space includes pending ships, so pending orders reduce what can still be built.
        return Region.instance.getUnitsSpace() >= getUnitSpaceOccupied() + cfg.getSpace();
    }

    public bool isUpgrading() {
        return building.isUpgrading();
    }

    private int getMaxUnitQuantity(GameResources price, int space) {
        int spaceMax = getMaxUnitQuantity(space);
        // A null price limits by space alone.
        if (price == null) {
            return spaceMax;
        }

        int priceMax = Region.instance.getResources().getMaxQuantity(price);

        return Mathf.Min(priceMax, spaceMax);
    }

    private int getMaxUnitQuantity(int space) {
        int currentSpace = Region.instance.getUnitsSpace() - getUnitSpaceOccupied();

        // Free space divided by ship space, rounded down. For example, capacity 20 with 13 used
        // and ships of size 3 allows 2.
        return Mathf.Min(currentSpace / space);
    }

    public Response build(CfgShip ship, int quantity, float secondsFromStart) {
        var response = new Response(building);
        GameResources price = ship.getPrice();
        UNIT_STATUS status = getStatus(ship);

        // REGULAR covers upgrading, no space or no money. Quantity is clamped by space. If it is
        // still nonzero and money is short, the ships go to the pending list instead of being
        // built.
        if (status == UNIT_STATUS.REGULAR) {
            response.isUpgrading = isUpgrading();

            quantity = Mathf.Min(quantity, getMaxUnitQuantity(ship.getSpace()));
            if (quantity == 0) {
                response.noSpace = true;
            } 
            else if (!Region.instance.canBuy(price, false) && response.isAllOk()) {
                addToPending(ship, quantity);
                response.result = true;
            }
        }
        else if (status == UNIT_STATUS.AVAILABLE) {
            // Quantity is clamped by both money and space, and the price is scaled to that
            // quantity before the purchase.
            int priceMaxQuantity = getMaxUnitQuantity(price, ship.getSpace());
            quantity = Mathf.Min(quantity, priceMaxQuantity);
            price = price.prod(quantity);

            if (Region.instance.canBuy(price, true)) {
                hangarRequest.add(ActionEnum.SHIPS_CREATE, secondsFromStart, ship.getId(), quantity);
                response.result = true;

                // The local queue is updated right away so the interface reflects the order before
                // the server replies.
                if (building.working != null) {
                    getWorking().addUnit(ship.getId(), quantity);
                }
                else {
                    building.addWork(new WorkingHangar(ship.getId(), quantity));
                }

                // Buying the most that money or space allows flushes the batch now instead of
                // waiting for it to go stale.
                if (quantity == priceMaxQuantity) {
                    hangarRequest.send();
                }
            }
        }

        return response;
    }

    private void addToPending(CfgShip ship, int quantity) {
        quantity = Mathf.Min(quantity, getMaxUnitQuantity(null, ship.getSpace()));
        if (workPending == null) {
            workPending = new WorkingHangar(ship.getId(), quantity);
        }
        else {
            workPending.addUnit(ship.getId(), quantity);
        }
    }

    public List<ConstructionItem> getPendingList() {
        return workPending != null ? workPending.list : new List<ConstructionItem>();
    }

    private WorkingHangar getWorking() {
        return (WorkingHangar) building.working;
    }

    /// <summary>
    /// An index past the end changes nothing. It returns true if items remain, and otherwise
    /// finishes the work and returns false. cancelUnit can change `quantity` through ref, so the
    /// request sends the amount actually cancelled.
    /// </summary>
    public bool cancel(int index, int quantity, float secondsFromStart) {
        WorkingHangar workingHangar = getWorking();
        if (workingHangar == null) {
            return false;
        }

        int oldSizeVersion = workingHangar.sizeVersion;

        if (index >= workingHangar.list.Count) {
            if (workingHangar.list.Count <= 0) {
                building.finishWork();
                return false;
            }
            return true;
        }

        int unitId = workingHangar.list[index].cfg.getId();

        workingHangar.cancelUnit(index, ref quantity, true);

        var response = workingHangar.list.Count > 0;
        if (!response) {
            building.finishWork();
        }

        hangarRequest.add(ActionEnum.SHIPS_CANCEL, secondsFromStart, index, unitId, quantity);
        // The batch is flushed when the cancel changed sizeVersion.
        if (oldSizeVersion != workingHangar.sizeVersion) {
            hangarRequest.send();
        }

        return response;
    }

    public void cancelPending(int index, int quantity) {
        workPending.cancelUnit(index, ref quantity, false);
    }

    public int getVersion() {
        return getWorking().version;
    }

    public int getSizeVersion() {
        return getWorking().sizeVersion;
    }

    public int getPendingSizeVersion() {
        return workPending.sizeVersion;
    }

    public List<ConstructionItem> getConstructionList() {
        return building.working != null ? getWorking().list : new List<ConstructionItem>();
    }

    public int getNextSeconds() {
        return building.working != null ? getWorking().getNextSeconds() : 0;
    }

    public int getUnitSpaceOccupied() {
        int pending = workPending != null ? workPending.getSpace() : 0;
        return Region.instance.getUnitSpaceOccupied() + pending;
    }

    public void clearPending() {
        workPending = null;
    }

    public GameResources getPendingPrice() {
        var price = new GameResources(0, 0, 0);
        // Requires workPending to be non-null.
        foreach (var item in workPending.list) {
            GameResources toAdd = item.cfg.getPrice().prod(item.quantity);

            price.metal += toAdd.metal;
            price.diamond += toAdd.diamond;
            price.zion += toAdd.zion;
            price.rubits += toAdd.rubits;
        }

        return price;
    }

    public void buyPending() {
        // Pending is cleared before replaying, so build's space checks no longer count these ships
        // twice. The shared timestamp lets the replayed builds merge into batches.
        List<ConstructionItem> pendingList = workPending.list;

        clearPending();
        
        float secondsFromStart = Time.realtimeSinceStartup;
        for (int i = 0; i < pendingList.Count; i++) {
            ConstructionItem item = pendingList[i];
            build(item.cfg, item.quantity, secondsFromStart);
        }
    }

    public enum UNIT_STATUS {HIDDEN, DISABLED, REGULAR, AVAILABLE}

    /// <summary>
    /// Holds at most one unsent server action. Calls for the same action and ship while the batch
    /// is active add to its quantity, and anything else sends the batch first.
    /// </summary>
    private class HangarRequest {
        private bool requestPending;
        private ActionEnum actionEnum;
        private int shipId;
        private int quantity;
        private int index;
        private float lastCall;
        private float firstCall;
        
        public void add(ActionEnum actionEnum, float secondsFromStart, int index, int shipId, int quantity) {
            // A cancel at a different queue position cannot share a batch, so the old one is sent
            // first.
            if (requestPending && this.index != index) {
                send();
            }

            add(actionEnum, secondsFromStart, shipId, quantity);
            this.index = index;
        }

        public void add(ActionEnum actionEnum, float secondsFromStart, int shipId, int quantity) {
            if (requestPending) {
                if (
                    this.actionEnum == actionEnum &&
                    this.shipId == shipId &&
                    isStillActive(secondsFromStart)
                ) {
                    this.quantity += quantity;
                    this.lastCall = secondsFromStart;
                    return;
                }

                send();
            }

            firstCall = secondsFromStart;
            lastCall = firstCall;
            
            requestPending = true;
            this.actionEnum = actionEnum;
            this.shipId = shipId;
            this.quantity = quantity;
        }

        private bool isStillActive(float secondsFromStart) {
            // A batch stays open while each call comes within 1 second of the previous one and
            // less than 3 seconds after the first. With a first call at 10.0, calls at 10.8 and
            // 11.7 merge, but one at 13.1 starts a new batch.
            return lastCall + 1 >= secondsFromStart && firstCall + 3 > secondsFromStart;
        }

        public void check() {
            float secondsFromStart = Time.realtimeSinceStartup;
            if (requestPending && !isStillActive(secondsFromStart)) {
                send();
            }
        }

        public void send() {
            if (!requestPending) {
                return;
            }

            // The request is stamped with the first call's time. Only cancels include the queue
            // index.
            if (actionEnum == ActionEnum.SHIPS_CANCEL) {
                Server.sendWithTime(actionEnum, firstCall, index, shipId, quantity);
            }
            else {
                Server.sendWithTime(actionEnum, firstCall, shipId, quantity);
            }

            requestPending = false;
        }
    }
}
