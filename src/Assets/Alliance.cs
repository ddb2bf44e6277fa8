/*
 * Builds an alliance from a flat array of string fields, read in a fixed order starting at index
 * 2, followed by a member count and that many '@'-separated member records whose medals are
 * summed. The permission checks then compare the local region's values and the parsed role against
 * these fields. The input must list its fields in exactly the order the constructor reads them.
 */
using System;
using System.Collections.Generic;

public class Alliance {
	public int id;
	public string name;
	public int xpLevelRequired;
	public int medalsRequired;
	public int superAdminId;
	public int myRole;
	public string privateText = String.Empty;
	public int totalMedals;
	public string monthCreated;
	public string yearCreated;
	public bool full;
	public AllianceStatusEnum status;
	public List<Member> members = new List<Member>();
	
	public Alliance (string[] elements) {
		// The first two elements are skipped. Every later field relies on this fixed position.
		int i = 2;
		this.id = int.Parse(elements[i++]);
		this.name = elements[i++];
		this.superAdminId = int.Parse(elements[i++]);
		this.myRole = int.Parse(elements[i++]);
		this.status = (AllianceStatusEnum) int.Parse(elements[i++]);
		this.xpLevelRequired = int.Parse(elements[i++]);
		this.medalsRequired = int.Parse(elements[i++]);
		this.monthCreated = NumberUtils.atLeastTwoDigits(int.Parse(elements[i++]));
		this.yearCreated = elements[i++];
		int count = int.Parse(elements[i++]);
		// full is set once here from the parsed count, and isFull and canJoin read this stored
		// value.
		full = count >= Game.prop(PropertyEnum.ALLIANCE_MAX_MEMBERS);
		for (int j = 0; j < count; j++) {
			Member member = new Member(elements[i++].Split('@'));
			members.Add(member);
			totalMedals += member.medals;
		}
		if (this.myRole >= 0) {
			// Whatever remains after the member records is rejoined with semicolons into
			// privateText. For example, 12 elements with i at 10 joins elements 10 and 11. A
			// negative role leaves it empty.
			this.privateText = String.Join(";", elements, i, elements.Length-i);
		}
	}
	
	public bool isFull () {
		return full;
	}
	
	public bool canJoin (Region region) {
		return region.getAllianceId() == 0
				&& region.hasUserName()
				&& !full
				&& status != AllianceStatusEnum.CLOSED
				&& region.getMedals() >= medalsRequired
				&& region.getExperienceLevel() >= xpLevelRequired;
	}
	
	public bool canManage () {
		return myRole > (int) Role.MEMBER;
	}
	
	public bool canManageMember (Member member) {
		// The alliance's super admin can never be managed by anyone, including themselves.
		if (member.userId == superAdminId)
			return false;
		int myUserId = Region.instance.getUserId();
		// The super admin may manage every other member. Anyone else may manage only strictly
		// lower roles, so two admins (role 1) cannot manage each other.
		return superAdminId == myUserId || myRole > member.role;
	}
	
	public enum MessageType {
		NORMAL,
		ALLIANCE_CREATE,
		ALLIANCE_CHANGED,
		ALLIANCE_ENTER,
		ALLIANCE_ROLE,
		ALLIANCE_KICK,
		ALLIANCE_KICK_REASON,
		ALLIANCE_LEAVE,
		ROLL = 99,
	}
	
	public enum Role {
		MEMBER,
		ADMIN,
		SUPER_ADMIN,
	}
	
	public class Member {
		public int userId;
		public int role;
		public int medals;
		public int xpLevel;
		public string userName;
		
		public Member (string[] elements) {
			int i = 0;
			userId = int.Parse(elements[i++]);
			userName = elements[i++];
			medals = int.Parse(elements[i++]);
			xpLevel = int.Parse(elements[i++]);
			role = int.Parse(elements[i++]);
		}
	}
}
