/*
 * Removes its GameObject once every listed Destructible has raised its destroy event. Each event
 * removes one entry, and the object goes when the list is empty. An empty list at Start never
 * triggers this.
 */
using UnityEngine;
using System.Collections.Generic;

public class KoboBomber : MonoBehaviour
{
    public List<Destructible> bombDestructibles;

    void Start()
    {
        foreach(Destructible destructible in bombDestructibles)
        {
            destructible.OnDestroyEvent += OnBombDestroyed;
        }
    }

    void OnBombDestroyed(Destructible destructible)
    {
        bombDestructibles.Remove(destructible);
        if(bombDestructibles.Count == 0)
        {
            Destroy(gameObject);
        }
    }
}
