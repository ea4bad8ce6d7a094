/*
 * APIData holds one request: its type key, a payload dictionary and an optional client key.
 * APIWrapperData groups requests under the type user_actions or admin_actions together with
 * connection fields, and it is the object the handler passes to the connection component's Send.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Pathfinding.Serialization.JsonFx;

[Serializable]
public class APIData
{
    public string type;
    public Dictionary<string, object> data;
    public string client_key;


    public APIData(string t, Dictionary<string, object> data)
    {
        type = t;
        this.data = data;
    }

    public APIData() { }

    public void SetType(string type)
    {
        this.type = type;
    }

    public void SetData(Dictionary<string, object> data)
    {
        this.data = data;
    }

    public void SetClientKey(string clientKey){
        this.client_key = clientKey;
    }
}

[Serializable]
public class APIWrapperData
{
    public string type;
    public List<object> data = new List<object>();
    public Dictionary<string, object> connection = new Dictionary<string, object>();

    public APIWrapperData() { type = "user_actions"; }

    /// <summary>
    /// new APIWrapperData() binds to the parameterless constructor, so leaving out the argument
    /// gives user_actions even though admin defaults to true here.
    /// </summary>
    public APIWrapperData(bool admin=true)
    {
        if (admin == true)
            type = "admin_actions";
        else
            type = "user_actions";
    }

    public void AddToBatch(object item)
    {
        data.Add(item);
        // connection is replaced with fresh fields on every add, so a wrapper that never received
        // an item keeps its empty dictionary.
        connection = Singleton<ApplicationManager>.Instance.ConnManComponent.GetConnectionFields(string.Empty);
    }

    public void Clear()
    {
        data.Clear();
        connection.Clear();
    }

    public void print()
    {
        Logger.Info("Data List: ");
        Logger.Info(JsonWriter.Serialize(data));
        Logger.Info("Connection dict: ");
        Logger.Info(JsonWriter.Serialize(connection));
    }
}
