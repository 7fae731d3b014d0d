/*
 * Serializable bundle of eleven string settings, most of them named as roots, URLs or CDN buckets.
 * The constructor fills each field from the argument of the same name.
 */
using UnityEngine;

/// <summary>
/// The Serializable attribute lets Unity's serializer store and restore these public fields.
/// </summary>
[System.Serializable]
public class Endpoint
{
    public string SOLRAREL_ROOT;
    public string SOLRAREL_MEC;
    public string SOLRAREL_EPUB_URL;
    public string ACE_ROOT;
    public string ACE_API_ROOT;
    public string NAVIO_MEP_CDN_BUCKET_NAME;
    public string SOLRAREL_CDN_BUCKET_NAME;
    public string SOLRAREL_IDENTITY_URL;
    public string SOLRAREL_API_ROOT;
    public string UNIVERSAL_CDN_BUCKET;
    public string SOLRAREL_APP_URL;

    /// <summary>
    /// Arguments map by position to the fields of the same name. Because every argument is a
    /// string, swapping two of them still compiles, so callers must keep this exact order.
    /// </summary>
    public Endpoint(string SOLRAREL_ROOT, string SOLRAREL_MEC, string SOLRAREL_EPUB_URL, string ACE_ROOT, string ACE_API_ROOT, string NAVIO_MEP_CDN_BUCKET_NAME,
    string SOLRAREL_CDN_BUCKET_NAME, string SOLRAREL_IDENTITY_URL, string SOLRAREL_API_ROOT, string UNIVERSAL_CDN_BUCKET, string SOLRAREL_APP_URL)
    {
        this.SOLRAREL_ROOT = SOLRAREL_ROOT;
        this.SOLRAREL_MEC = SOLRAREL_MEC;
        this.SOLRAREL_EPUB_URL = SOLRAREL_EPUB_URL;
        this.ACE_ROOT = ACE_ROOT;
        this.ACE_API_ROOT = ACE_API_ROOT;
        this.NAVIO_MEP_CDN_BUCKET_NAME = NAVIO_MEP_CDN_BUCKET_NAME;
        this.SOLRAREL_CDN_BUCKET_NAME = SOLRAREL_CDN_BUCKET_NAME;
        this.SOLRAREL_IDENTITY_URL = SOLRAREL_IDENTITY_URL;
        this.SOLRAREL_API_ROOT = SOLRAREL_API_ROOT;
        this.UNIVERSAL_CDN_BUCKET = UNIVERSAL_CDN_BUCKET;
        this.SOLRAREL_APP_URL = SOLRAREL_APP_URL;
    }
}
