/*
 * Persists user identity and per-device settings in two '@'-separated text files under
 * Application.persistentDataPath. user.data holds the user id and hash, and general.data holds the
 * files version, language, HQ level, last-read message ids and flags. The constructor loads both
 * files at once, and the setters write everything back through save when a value changes. loadFile
 * and save match fields by position, so both must keep the same field order.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class Config {
    public int userId;
    
    public int langId;
    
    public int hqLevel;
    
    public int filesVersion;
    
    public int lastGlobalChatMessageId;
    
    public int lastAllianceMessageId;
    
    public int lastPrivateMessageId;
    
    public int lastGlobalMessageId;
    
    public bool rubitsAccessed;

    public bool musicOn = true;

    public string hash;
    
    public string userFilePath;
    
    public string dataFilePath;
    
    /// <summary>
    /// Holds the user id read from user.data, or 0 if none was loaded; save compares against it to
    /// decide whether user.data must be rewritten.
    /// </summary>
    private int loadedUser;
    
    public Config() {
        this.userFilePath = Application.persistentDataPath + "/user.data";
        this.dataFilePath = Application.persistentDataPath + "/general.data";
        this.loadFile();
    }
    
    private void loadFile() {
        // Without a user file nothing else is read. Only the language is chosen: 1 for a
        // Portuguese system language and 0 otherwise.
        if (!File.Exists(this.userFilePath)) {
            if (Application.systemLanguage == SystemLanguage.Portuguese) {
                this.langId = 1;
                return;
            }
            this.langId = 0;
            return;
        }
        string[] userSlices = this.getDataSlices(this.userFilePath);
        // Fewer than two slices means there is no id and hash, so every other field keeps its
        // default.
        if (userSlices.Length < 2) {
            return;
        }
        this.userId = int.Parse(userSlices[0]);
        this.hash = userSlices[1];
        this.loadedUser = this.userId;
        string[] dataSlices = this.getDataSlices(this.dataFilePath);
        // At least seven fields are required. The music flag and the last global message id are
        // optional trailing fields, so shorter files still load.
        if (dataSlices.Length < 7) {
            return;
        }
        int index = 0;
        this.filesVersion = int.Parse(dataSlices[index++]);
        this.langId = int.Parse(dataSlices[index++]);
        this.hqLevel = int.Parse(dataSlices[index++]);
        this.lastAllianceMessageId = int.Parse(dataSlices[index++]);
        this.lastPrivateMessageId = int.Parse(dataSlices[index++]);
        this.lastGlobalChatMessageId = int.Parse(dataSlices[index++]);
        this.rubitsAccessed = dataSlices[index++] == "1";
        // musicOn is read only when nine or more slices exist; otherwise it keeps its default of
        // true.
        if (dataSlices.Length >= 9) {
            this.musicOn = dataSlices[index++] == "1";
        }
        if (index < dataSlices.Length) {
            this.lastGlobalMessageId = int.Parse(dataSlices[index++]);
        }
    }

    public void save() {
        // user.data is written only when the id differs from the loaded one, as after setUser on a
        // device with no user file.
        if (this.userId != this.loadedUser) {
            this.saveData(this.userFilePath, this.userId + "@" + this.hash);
        }
        // Writes all nine fields in the order loadFile reads them, so a freshly saved file always
        // includes the optional fields.
        StringBuilder stringBuilder = new StringBuilder().Append(this.filesVersion).Append("@").Append(this.langId).Append("@").Append(this.hqLevel).Append("@").Append(this.lastAllianceMessageId).Append("@").Append(this.lastPrivateMessageId).Append("@").Append(this.lastGlobalChatMessageId).Append("@").Append(this.rubitsAccessed ? 1 : 0).Append("@").Append(this.musicOn ? 1 : 0).Append("@").Append(this.lastGlobalMessageId);
        this.saveData(this.dataFilePath, stringBuilder.ToString());
    }
    
    public string getLanguageCode() {
        // Any langId other than 0 yields Portuguese.
        return (this.langId == 0) ? "en" : "pt";
    }
    
    public void setHQLevel(int hqLevel) {
        if (this.hqLevel != hqLevel) {
            this.hqLevel = hqLevel;
            this.save();
        }
    }
    
    public void setLanguage(int langId) {
        // Unlike the other setters, this one saves even when the value is unchanged.
        this.langId = langId;
        this.save();
    }
    
    public void setRubitsAccessed(bool accessed) {
        if (this.rubitsAccessed != accessed) {
            this.rubitsAccessed = accessed;
            this.save();
        }
    }
    
    public void setFilesVersion(int filesVersion) {
        if (this.filesVersion != filesVersion) {
            this.filesVersion = filesVersion;
            this.save();
        }
    }
    
    private string[] getDataSlices(string filePath) {
        // Reads the whole file and splits it on '@'; a file with no '@' yields a single slice.
        return File.ReadAllText(filePath).Split(new char[] { '@' });
    }
    
    private void saveData(string filePath, string text) {
        File.WriteAllText(filePath, text);
    }
    
    /// <summary>
    /// Only clears the fields; a later save call is needed to write them to disk.
    /// </summary>
    public void resetLastMessages() {
        this.lastAllianceMessageId    = 0;
        this.lastPrivateMessageId     = 0;
        this.lastGlobalMessageId      = 0;
        this.lastGlobalChatMessageId  = 0;
    }
    
    public bool isNewUser() {
        return this.userId == 0;
    }

    public void setUser(int userId, string hash) {
        // Only a user with id 0 may be assigned. The message ids are reset to 0 before everything
        // is saved.
        if (this.userId != 0) {
            throw new Exception("New user called with an user id already set");      
        }
        this.userId  = userId;
        this.hash    = hash;
        this.resetLastMessages();
        this.save();
    }
    
    public bool isMusicOn() {
        return this.musicOn;
    }
    
    public void setMusic(bool isOn) {
        if (musicOn != isOn) {
            musicOn = isOn;
            this.save();
        }
    }
}
