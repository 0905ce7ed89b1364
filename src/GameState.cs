/*
 * Base state component that queues messages and, only between Enter and Exit, handles them and
 * runs Excute every frame. The queue is created in Start, so messages sent before then are
 * silently dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameState : MonoBehaviour
{
    protected Queue<GameMessage> m_messageQueue;
    protected GameManager gameManager;

    public virtual void TranslateMessage(GameMessage message)
    {
        if (m_messageQueue != null)
        {
            m_messageQueue.Enqueue(message);
        }
    }

    // Handle Messages here !
    protected virtual void HandleUpdateMessage()
    {
    }

    // Use this for initialization
    protected virtual void Start()
    {
        m_messageQueue = new Queue<GameMessage>();
        gameManager = GameManager.S;
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (isInState)
        {
            HandleUpdateMessage();
            Excute();
        }
    }

    /// <summary>
    /// Starts false, so a state does nothing in Update until Enter is called.
    /// </summary>
    private bool isInState = false;

    public virtual void Enter()
    {
        isInState = true;
    }

    protected virtual void Excute()
    {
    }

    public virtual void Exit()
    {
        isInState = false;
    }
}
