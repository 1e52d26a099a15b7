using System.Linq;
using UnityEngine;
using PurrNet;

/// <summary>
/// Cuts a non-static building item in two at the aimed point along its cuttableAxis.
/// </summary>
public class Saw : Tool
{
    public override void Init(Boot boot, ToolsFactory toolsFactory)
    {
        _boot = boot;
        _toolsFactory = toolsFactory;
        toolNet.Init(_boot, this);
    }

    public BuildingItem.BuildingMaterial[] validMaterials;
    public float minMass = 0.2f; // Próg minimalnej masy

    public override void UseTool(Ray ray, int useKeyId = 0)
    {
        // All non-player hits are kept, but only the nearest is used.
        var hits = Physics.RaycastAll(ray, 100)
            .Where(h => h.collider.tag != "Player")
            .OrderBy(h => h.distance)
            .ToArray();

        if (hits.Length < 1)
            return;


        BuildingItem originalBuilding = hits[0].collider.GetComponent<BuildingItem>();
        if (!originalBuilding)
            return;

        if (originalBuilding.isStatic)
            return;
        
        // Only key 0 cuts.
        if (useKeyId != 0)
            return;
        if (!validMaterials.Contains(originalBuilding.buildingMaterial))
            return;

        Cut(originalBuilding, hits[0].point);
    }

    /// <summary>
    /// Pieces are created and nails moved while the original still exists, because MigrateNails
    /// reads its transform; it is destroyed last.
    /// </summary>
    public void Cut(BuildingItem originalBuilding, Vector3 cutPoint)
    {
        // BoxCollider reprezentujący całą komórkę
        Bounds cellBounds = originalBuilding.boxCollider.bounds;

        // Znajdź lokalną pozycję punktu cięcia względem oryginalnego obiektu
        Vector3 localCutPoint = originalBuilding.transform.InverseTransformPoint(cutPoint);

        // Pobierz parametry oryginalnego obiektu
        Vector3 originalPosition = originalBuilding.transform.position;
        // Example: size 2 along the axis and a cut at local 0.5 give cutNormalized 0.5, t 0.75,
        // factorA -0.75 and factorB 0.25.
        Quaternion originalRotation = originalBuilding.transform.rotation;
        // cutAxis indykuje oś, WZDŁUŻ KTÓREJ tniemy (np. Vector3.right = X)
        Vector3 cutAxis = originalBuilding.cuttableAxis.normalized;

        Vector3 originalBoxSize = originalBuilding.boxCollider.size;
        Vector3 originalViewScale = originalBuilding.viewTransform.localScale;

        // Obliczenia do podziału
        // d: całkowita grubość/długość elementu wzdłuż osi cięcia (uwzględniając obrócenia)
        float d = Vector3.Dot(originalBoxSize, cutAxis);

        // localCutPoint: odległość punktu cięcia po tej samej osi (relatywna do środka, ponieważ Transform siedzi w środku BoxCollidera)
        float localCutPointProj = Vector3.Dot(localCutPoint, cutAxis);

        // Normalizujemy odległość do przedziału <-1, 1>
        float cutNormalized = Mathf.Clamp((2f * localCutPointProj) / d, -0.99f, 0.99f);

        // Wyliczamy procent (od 0 do 1)
        float t = (cutNormalized + 1f) * 0.5f;

        // Dynamiczne skalowanie zamiast magic numbers 0.45f i 0.55f
        float factorA = -t;
        // The clamp keeps t within 0.005 to 0.995, so neither piece gets a zero share.
        float factorB = 1.0f - t;

        // Tworzenie dwóch części dokładnie w punkcie injection
        BuildingItem pieceBuildingA = CreatePiece(originalBuilding, originalPosition, originalRotation, cutAxis,
            factorA, originalBoxSize, originalViewScale, cellBounds.center);
        BuildingItem pieceBuildingB = CreatePiece(originalBuilding, originalPosition, originalRotation, cutAxis,
            factorB, originalBoxSize, originalViewScale, cellBounds.center);

        _boot.toolsFactory.MigrateNails(originalBuilding, pieceBuildingA, pieceBuildingB, cutPoint, cutAxis);

        // Usunięcie oryginalnego budynku
        _boot.buildingsFactory.DestroyBuilding(originalBuilding);
    }

    // Metoda prywatna do stworzenia każdej z dwóch połówek
    private BuildingItem CreatePiece(BuildingItem original, Vector3 originalPosition, Quaternion originalRotation,
        Vector3 cutAxis, float scaleFactor, Vector3 originalBoxSize, Vector3 originalViewScale,
        Vector3 boxCenter)
    {
        // Tworzymy nową instancję bazując na oryginale
        BuildingItem newPiece = Boot.Instantiate(_boot.buildingsFactory.GetSpawnablePrefab(original), originalPosition,
            originalRotation, original.transform.parent);

        // Oblicz lokalny rozmiar
        Vector3 localSize = originalBoxSize;
        // The sign of scaleFactor picks the side and its magnitude is the share kept. With axis X
        // and 0.75 this gives (0.75, 1, 1).
        Vector3 localScaleFactors = Vector3.one - cutAxis * (1.0f - Mathf.Abs(scaleFactor));

        // Nowy lokalny rozmiar BoxCollidera
        localSize = Vector3.Scale(localSize, localScaleFactors);

        // The share of the length also scales tartgetScale.
        newPiece.tartgetScale.value = Mathf.Abs(scaleFactor) * original.tartgetScale.value;

        // This relies on the transform sitting at the box center. With size 2, share 0.75 moves
        // the piece -0.25 and share 0.25 moves it +0.75, so the pieces span -1..0.5 and 0.5..1.
        Vector3 localOffset = Vector3.Scale(cutAxis, (originalBoxSize - localSize) * 0.5f * Mathf.Sign(scaleFactor));
        newPiece.transform.position = originalPosition + (originalRotation * localOffset);
        
        // Zachowanie właściwości fizycznych
        newPiece.buildingMaterial = original.buildingMaterial;
        newPiece.isStatic = original.isStatic;
        newPiece.cuttableAxis = original.cuttableAxis;

        _boot.buildingsFactory.RegisterBuilding(newPiece);
        
        // Skalowanie masy
        newPiece.buildingRigidbody.mass = Mathf.Max(original.buildingRigidbody.mass * Mathf.Abs(scaleFactor), minMass);

        return newPiece;
    }

    public override void UseStart(Player user, int useKeyId = 0)
    {
        user.animator.OnSawUse();
    }
}
