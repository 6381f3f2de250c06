/*
 * Shows ActiveMesh and hides InactiveMesh while LaserActive is true, and the reverse while it is
 * false. It refreshes once at Start and again on every change reported while enabled.
 */
using UnityEngine;

/// <summary>Controls what mesh is displayed on the LaserShooterEnemy</summary>
public class LaserShooterMeshController : MonoBehaviour
{
    public Observable<bool> LaserActive = new();

    [Header("Refs")] 
    [SerializeField] private GameObject ActiveMesh;
    [SerializeField] private GameObject InactiveMesh;
    
    private void Start()
    {
        UpdateMesh();
    }

    private void OnEnable()
    {
        LaserActive.OnValueChanged += OnLaserActiveChanged;
    }

    private void OnDisable()
    {
        LaserActive.OnValueChanged -= OnLaserActiveChanged;
    }

    /// <summary>
    /// Both arguments are ignored, and UpdateMesh reads the current LaserActive.Value.
    /// </summary>
    void OnLaserActiveChanged(bool prevValue, bool newValue)
    {
        UpdateMesh();
    }

    private void UpdateMesh()
    {
        ActiveMesh.SetActive(LaserActive.Value);
        InactiveMesh.SetActive(!LaserActive.Value);
    }
}
