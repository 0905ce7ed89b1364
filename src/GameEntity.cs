/*
 * Base component that queues incoming GameMessages and drains them through the overridable
 * HandleUpdateMessage once per Update. The queue is created in Awake, so messages sent before then
 * are logged and dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameEntity : MonoBehaviour
{
    protected Queue<GameMessage> m_messageQueue;

    public virtual void TranslateMessage(GameMessage message, bool a_bForceHandleMessage = false)
    {
        if (m_messageQueue != null)
        {
            m_messageQueue.Enqueue(message);

            // Forcing handles the queue right away instead of waiting for the next Update.
            if (a_bForceHandleMessage)
            {
                HandleUpdateMessage();
            }
        }
        else
        {
            Debug.Log("m_messageQueue Not ready yet");
        }
    }

    // Handle Messages here !
    protected virtual void HandleUpdateMessage()
    {
    }

    // Use this for initialization
    protected virtual void Awake()
    {
        m_messageQueue = new Queue<GameMessage>();
    }

    // Use this for initialization
    protected virtual void Start()
    {

    }

    // Update is called once per frame
    protected virtual void Update()
    {
        HandleUpdateMessage();
    }
}
