-- MariaDB schema of the tables the back-end jobs use, in their plainest working form.
-- Load into the quatefendb database (connection string "quatefendb").

CREATE TABLE IF NOT EXISTS user_master (
    user_master_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    loginid VARCHAR(255),
    name VARCHAR(255),
    phone1 VARCHAR(64),
    ip VARCHAR(64),
    migrated_to_new_version_of_licensing TINYINT(1) DEFAULT 0,
    feature_disabled_list TEXT,
    feature_extended_conf_data TEXT,
    ishybrid TINYINT(1) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS keysdata (
    keys_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    email VARCHAR(255),
    status VARCHAR(32),
    key_type INT DEFAULT 0,
    invites_sent INT DEFAULT 0,
    decryptionkey TEXT,
    invited_by_keys_id BIGINT,
    created DATETIME,
    user_group VARCHAR(1024)
);

CREATE TABLE IF NOT EXISTS r_retail_users_keys (
    keys_id BIGINT,
    user_master_id BIGINT
);

CREATE TABLE IF NOT EXISTS domains (
    domain_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    user_master_id BIGINT,
    domain VARCHAR(255),
    deleted TINYINT(1) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS r_domain_keys (
    keys_id BIGINT,
    domain_id BIGINT,
    allow_personal_configuration TINYINT(1) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS quatefen_audits (
    quatefen_audits_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    user_master_id BIGINT,
    loggedinuser VARCHAR(1024),
    owneridentity VARCHAR(1024),
    corporate_id BIGINT,
    action VARCHAR(1024),
    agent VARCHAR(1024),
    recipients VARCHAR(1024),
    securedobject VARCHAR(1024),
    details VARCHAR(1024),
    oldvalue VARCHAR(1024),
    newvalue VARCHAR(1024),
    affectedidentity VARCHAR(1024),
    datetime DATETIME
);

CREATE TABLE IF NOT EXISTS sot_data (
    keys_id BIGINT,
    key_version INT
);

CREATE TABLE IF NOT EXISTS temporary_hold (
    keys_id BIGINT,
    temporary_reference VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS event_tracking (
    event_tracking_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    event_name VARCHAR(255),
    event_date DATETIME,
    email VARCHAR(255),
    account_type VARCHAR(64),
    domain VARCHAR(255),
    invited_date DATETIME,
    invited_by_name VARCHAR(255),
    invited_by_email VARCHAR(255),
    status VARCHAR(64),
    name VARCHAR(255),
    phone VARCHAR(64),
    invite_url VARCHAR(1024),
    keybackup VARCHAR(64),
    invites_sent INT,
    ios VARCHAR(64),
    android VARCHAR(64),
    windowsmobile VARCHAR(64),
    outlook VARCHAR(64),
    mac VARCHAR(64),
    gwa VARCHAR(64),
    keys_id BIGINT,
    geodetails TEXT,
    ip_for_geo_details VARCHAR(64)
);

CREATE TABLE IF NOT EXISTS lead_lists (
    id INT AUTO_INCREMENT PRIMARY KEY,
    alias VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS leads (
    id BIGINT AUTO_INCREMENT PRIMARY KEY,
    email VARCHAR(255) UNIQUE,
    is_published TINYINT(1),
    date_identified DATETIME,
    points INT,
    date_added DATETIME,
    date_modified DATETIME,
    firstname VARCHAR(255),
    lastname VARCHAR(255),
    phone VARCHAR(64),
    quatefen_invited_date VARCHAR(64),
    quatefen_invited_by VARCHAR(255),
    quatefen_acceptance_date DATETIME NULL,
    quatefen_domain VARCHAR(255),
    quatefen_ip_address VARCHAR(64),
    quatefen_invites_sent INT,
    quatefen_invite_url VARCHAR(1024)
);

CREATE TABLE IF NOT EXISTS lead_lists_leads (
    lead_id BIGINT,
    leadlist_id INT,
    manually_removed TINYINT(1),
    manually_added TINYINT(1),
    date_added DATETIME,
    PRIMARY KEY (lead_id, leadlist_id)
);

CREATE TABLE IF NOT EXISTS product (
    product_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS corp_license (
    license_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    product_id BIGINT,
    user_master_id BIGINT,
    status INT DEFAULT 0
);

CREATE TABLE IF NOT EXISTS license_keys (
    license_id BIGINT,
    keys_id BIGINT
);

CREATE TABLE IF NOT EXISTS features (
    features_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    code VARCHAR(64),
    category VARCHAR(255),
    default_enabled_value TINYINT(1),
    corporate_level TINYINT(1)
);

CREATE TABLE IF NOT EXISTS product_features (
    product_id BIGINT,
    features_id BIGINT
);

CREATE TABLE IF NOT EXISTS corporate_group_configurations (
    corporate_user_master_id BIGINT,
    group_name VARCHAR(255),
    disabled_feature_codes TEXT,
    feature_extended_conf_data TEXT
);

CREATE TABLE IF NOT EXISTS user_configuration (
    keys_id BIGINT,
    feature_extended_conf_data TEXT,
    disabled_feature_codes TEXT
);

CREATE TABLE IF NOT EXISTS quatefen_configurations (
    individual_user_license_configuration TEXT,
    disabled_feature_codes TEXT
);

CREATE TABLE IF NOT EXISTS corporate_configurations (
    user_master_id BIGINT,
    classification TEXT
);

CREATE TABLE IF NOT EXISTS gdpr_user_company_info (
    email VARCHAR(255),
    metadata BLOB,
    modified DATETIME
);

CREATE TABLE IF NOT EXISTS gdpr_groups (
    gdpr_group_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    gdpr_group_name VARCHAR(255),
    gdpr_group_email_id VARCHAR(255),
    gdpr_corporate_user_id BIGINT
);

CREATE TABLE IF NOT EXISTS gdpr_group_user (
    gdpr_group_id BIGINT,
    gdpr_user_email VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS rms (
    requestid VARCHAR(64),
    gxkid VARCHAR(255),
    sender VARCHAR(255),
    xmldata TEXT,
    creation_date DATETIME,
    modification_date DATETIME
);

CREATE TABLE IF NOT EXISTS securesign (
    email_id VARCHAR(256),
    metadata LONGBLOB,
    modified DATETIME
);

CREATE TABLE IF NOT EXISTS securesign_transactions (
    email VARCHAR(255),
    action VARCHAR(255),
    action_date DATETIME,
    machine_ip VARCHAR(64),
    machine_name VARCHAR(255),
    details LONGTEXT
);

CREATE TABLE IF NOT EXISTS user_notification (
    ephemeral_id VARCHAR(255),
    email_id VARCHAR(255),
    created_date DATETIME,
    modified_date DATETIME
);

CREATE TABLE IF NOT EXISTS onsite_configuration (
    user_master_id BIGINT,
    hybrid_point_url VARCHAR(1024)
);

CREATE TABLE IF NOT EXISTS domain_uploads (
    domain_uploads_id BIGINT AUTO_INCREMENT PRIMARY KEY,
    domain VARCHAR(255),
    gwaentry TEXT,
    email VARCHAR(255),
    status INT,
    hybrid_point_url VARCHAR(1024)
);

-- The Gantt example page's tables (example/gantt).
CREATE TABLE IF NOT EXISTS gantt_tasks (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NULL,
    Title VARCHAR(255),
    `Start` DATETIME,
    `End` DATETIME,
    Progress INT,
    Color VARCHAR(32)
);

CREATE TABLE IF NOT EXISTS gantt_dependencies (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    PredecessorID INT,
    SuccessorID INT,
    DependencyType INT
);

CREATE TABLE IF NOT EXISTS gantt_resources (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(255),
    Color VARCHAR(32)
);

CREATE TABLE IF NOT EXISTS gantt_resource_assignments (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TaskID INT,
    ResourceID INT
);
